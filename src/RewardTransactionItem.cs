/*
 * Unity component holding a public UI Text reference, set in inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardTransactionItem : MonoBehaviour
{
    public Text label;
}
