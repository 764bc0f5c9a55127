/*
 * A distributor that spawns and removes nothing. Create skips options and parenting, and Init only
 * subscribes to session teardown so the object is still destroyed with the session. The periodic
 * pass and spawn listening are empty overrides.
 */
using UnityEngine;

public class NoDistributor : Distributor
{
    public static new NoDistributor Create(Session session)
    {
        GameObject go = new GameObject("NoFoodDistributor");
        NoDistributor distributor = go.AddComponent<NoDistributor>();
        distributor.Init(null, session);
        return distributor;
    }

    protected override void Init(DistributorOptions options, Session session)
    {
        session.WillDestroy += onSessionWillDestroy;
    }
    protected override void FixedUpdate()
    {
    }

    public override void StartListeningToSpawns()
    {
    }
}
