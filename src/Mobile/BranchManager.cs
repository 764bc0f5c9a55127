/*
 * Keeps a single persistent BranchManager across scenes. It starts a Branch session, passes
 * incoming deep-link parameters to InviteParams, and builds share links. ShareApp and ShareInvite
 * each keep the last universal object and link properties they built and reuse them while the
 * input matches, so repeated shares of the same score or room send the same content. The outcome
 * of each share is only logged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mobile
{
  public class BranchManager : MonoBehaviour
  {
    private BranchUniversalObject lastShareUniversalObject;
    private BranchLinkProperties lastShareLinkProperties;
    private string lastShareScore;

    private BranchUniversalObject lastInviteUniversalObject;
    private BranchLinkProperties lastInviteLinkProperties;

    public static BranchManager Instance { get; private set; }

    private void Awake()
    {
      // A later copy destroys its own GameObject and returns, which leaves the first instance as
      // Instance; that survivor is kept alive across scene loads.
      if (Instance != null)
      {
        Debug.LogWarning("More than one branchmanager... destroying latest");
        Destroy(gameObject);
        return;
      }

      Instance = this;
      DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
      Debug.Log("Initializing branch");
      Branch.initSession(CallbackWithParams);
    }

    public void CallbackWithParams(Dictionary<string, object> parameters, string error)
    {
      // On error the parameters are ignored and only the message is logged; otherwise they go to
      // InviteParams.
      if (error != null)
      {
        Debug.Log("Branch Error: " + error);
      }
      else
      {
        // params are the deep linked params associated with the link that the user clicked before showing up
        InviteParams.Set(parameters);
      }
    }

    public void ShareApp(string formattedScore)
    {
      // Rebuilds only on the first share or when the score text differs. For example, sharing
      // "120" twice reuses the first object and its random canonical identifier, while "150"
      // builds a new one.
      if (lastShareUniversalObject == null || lastShareScore != formattedScore)
      {
        // otherwise use cached
        lastShareScore = formattedScore;
        lastShareUniversalObject = new BranchUniversalObject();
        lastShareUniversalObject.contentIndexMode = 1;
        lastShareUniversalObject.canonicalIdentifier = Util.Misc.RandomId();
        lastShareUniversalObject.title = "Fungi.game";
        // An empty or null score selects the generic game description instead of the score
        // message.
        if (string.IsNullOrEmpty(formattedScore))
        {
          lastShareUniversalObject.contentDescription = "Leech your way to the top and become the largest of all Fungi in this multiplayer browser game. Which strategy will get you the win?";
        }
        else
        {
          lastShareUniversalObject.contentDescription = "I just scored " + formattedScore + " in a game of Fungi. Try and beat my highscore!";
        }
        lastShareUniversalObject.imageUrl = "http://share-image.example/og.png";

        lastShareLinkProperties = new BranchLinkProperties();
        lastShareLinkProperties.feature = "Share";
      }

      Debug.Log("Sharing link");
      Branch.shareLink(lastShareUniversalObject, lastShareLinkProperties, "Check out Fungi.game!", (parameters, error) =>
      {
        if (error != null)
        {
          Debug.LogError("Branch.shareLink failed: " + error);
        }
      });

    }

    public void ShareInvite(string playerName, string roomId, string queueName)
    {
      // The cache is reused when the stored control parameters already hold roomId as a value.
      // Otherwise new objects are built, with the player name, queue name and room id added as
      // control parameters.
      if (lastInviteLinkProperties == null || !lastInviteLinkProperties.controlParams.ContainsValue(roomId))
      {
        // otherwise use cached
        lastInviteUniversalObject = new BranchUniversalObject();
        lastInviteUniversalObject.contentIndexMode = 1;
        lastInviteUniversalObject.canonicalIdentifier = Util.Misc.RandomId();
        lastInviteUniversalObject.title = "Join me in a game of Fungi!";
        lastInviteUniversalObject.contentDescription = playerName + " challenges you to join a game of Fungi. Open this link to start playing!";
        lastInviteUniversalObject.imageUrl = "http://share-image.example/og.png";

        lastInviteLinkProperties = new BranchLinkProperties();
        lastInviteLinkProperties.feature = "invite";
        lastInviteLinkProperties.controlParams.Add("Playername", playerName);
        lastInviteLinkProperties.controlParams.Add("QueueName", queueName);
        lastInviteLinkProperties.controlParams.Add("RoomId", roomId);
      }

      Debug.Log("Sharing invite");
      Branch.shareLink(lastInviteUniversalObject, lastInviteLinkProperties, "Come join me in a game of Fungi!", (parameters, error) =>
      {
        if (error != null)
        {
          Debug.LogError("Branch.shareLink failed: " + error);
        }
        else
        {
          // A successful callback can still arrive without parameters, so the null case is logged
          // separately.
          if (parameters != null)
          {
            Debug.Log("Branch.shareLink: " + parameters["sharedLink"].ToString() + " " + parameters["sharedChannel"].ToString());
          }
          else
          {
            Debug.Log("shareLink: All null");
          }
        }
      });
    }
  }

}
