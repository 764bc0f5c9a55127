/*
 * Builds a scrolling hall-of-fame strip. Fill clears the rows under ContentParent and asks
 * ClientHofProvider for data; its callback adds an optional message row, then weekly and all-time
 * sections. Each section is a header followed by alternating rank and name-and-score rows. Fill
 * also moves ScrollRT to the right edge of WidthRT and turns on the marquee that Update runs each
 * frame. Start and Refresh call Fill. SetEntered shows a congratulation row and calls Fill after
 * five seconds. SetError and SetInvite hide the list and show a coloured text line instead.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace Mobile
{
    public class MobileHOF : MonoBehaviour
    {
        public GameObject TimeZonePrefab;
        public GameObject RankPrefab;
        public GameObject NameAndScorePrefab;
        public GameObject EnteredPrefab;

        public TMP_Text ErrorMsgText;

        public Transform ContentParent;
        public RectTransform ScrollRT, WidthRT;

        /// <summary>
        /// Turned on only by Fill after ScrollRT is placed at the right edge, and off in Clear, so
        /// the marquee does not move while rows are torn down.
        /// </summary>
        private bool shouldScroll = false;

        /// <summary>
        /// Set in OnDestroy and checked by WaitAndCall, so a delayed Fill is skipped once this
        /// component is gone.
        /// </summary>
        private bool isDestroyed;

        private void Awake()
        {
            // Stays hidden until SetError or SetInvite reveals it.
            ErrorMsgText.gameObject.SetActive(false);
        }

        private void Start()
        {
            Fill();
        }

        private void OnDestroy()
        {
            isDestroyed = true;
        }

        public void Refresh()
        {
            // The mark is set before Fill, so it is already in place when Fill calls GetHOF.
            ClientHofProvider.MarkRefresh();
            Fill();
        }

        public void SetEntered(bool weekly, int rank)
        {
            // Clear also stops the marquee, so the entered notice stays still until the delayed
            // Fill restarts it.
            Clear();
            GameObject newEnteredGameObj = Instantiate(EnteredPrefab, ContentParent);
            MobileHOFEntered newEntered = newEnteredGameObj.GetComponent<MobileHOFEntered>();
            newEntered.Set(weekly, rank);

            // After 5 seconds the list is rebuilt in place of the notice.
            StartCoroutine(WaitAndCall(5f, () => {
                Fill();
            }));
        }

        public void SetError(string errorMsg)
        {
            // Rows are only hidden, not destroyed, and the message takes their place.
            ContentParent.gameObject.SetActive(false);
            ErrorMsgText.gameObject.SetActive(true);
            ErrorMsgText.color = Color.red;
            ErrorMsgText.text = errorMsg;
        }

        public void SetInvite()
        {
            ContentParent.gameObject.SetActive(false);
            ErrorMsgText.gameObject.SetActive(true);
            ErrorMsgText.color = Theme.DarkGrayColor;
            ErrorMsgText.text = "You've been invited by "+InviteParams.Playername + " to join a game!";
        }

        /// <summary>
        /// Runs callback once after d seconds, unless OnDestroy has run in the meantime.
        /// </summary>
        IEnumerator WaitAndCall(float d, System.Action callback)
        {
            yield return new WaitForSeconds(d);
            if (!isDestroyed)
            {
                callback?.Invoke();
            }
        }

        void Clear()
        {
            // Walks children from last to first, so removing one does not shift the indexes still
            // to visit.
            for (int i = ContentParent.childCount - 1; i >= 0; i--)
            {
                Destroy(ContentParent.GetChild(i).gameObject);
            }
            shouldScroll = false;
        }

        void Fill()
        {
            Clear();

            // The callback builds all rows in order. For example, a message plus 3 weekly entries
            // and no all-time entries gives 1 + 1 + 3×2 = 8 children.
            ClientHofProvider.GetHOF(GameOptions.DefaultOrLastProtocol, hof =>
            {
                // Show HOF message at the top
                if (!string.IsNullOrEmpty(hof.message))
                {
                    GameObject newNASGameObj = Instantiate(NameAndScorePrefab, ContentParent);
                    MobileHOFNameAndScore newNAS = newNASGameObj.GetComponent<MobileHOFNameAndScore>();
                    newNAS.Set(hof.message);
                }

                // Weekly
                if (hof.weekly.Count > 0)
                {
                    GameObject newTimeZoneGameObj = Instantiate(TimeZonePrefab, ContentParent);
                    MobileHOFTimeZone newTimeZone = newTimeZoneGameObj.GetComponent<MobileHOFTimeZone>();
                    newTimeZone.Set(MobileHOFTimeZone.MobileHOFTimeZones.Weekly);
                    for (int i = 0; i < hof.weekly.Count; i++)
                    {
                        // Ranks are one-based, so index 0 shows as #1.
                        int rank = i + 1;

                        GameObject newRankGameObj = Instantiate(RankPrefab, ContentParent);
                        MobileHOFRank newRank = newRankGameObj.GetComponent<MobileHOFRank>();
                        newRank.Set(rank);

                        GameObject newNASGameObj = Instantiate(NameAndScorePrefab, ContentParent);
                        MobileHOFNameAndScore newNAS = newNASGameObj.GetComponent<MobileHOFNameAndScore>();
                        newNAS.Set(hof.weekly[i].name, hof.weekly[i].score);
                    }
                }

                // All-time
                if (hof.allTime.Count > 0)
                {
                    GameObject newTimeZoneGameObj = Instantiate(TimeZonePrefab, ContentParent);
                    MobileHOFTimeZone newTimeZone = newTimeZoneGameObj.GetComponent<MobileHOFTimeZone>();
                    newTimeZone.Set(MobileHOFTimeZone.MobileHOFTimeZones.AllTime);
                    for (int i = 0; i < hof.allTime.Count; i++)
                    {
                        int rank = i + 1;

                        GameObject newRankGameObj = Instantiate(RankPrefab, ContentParent);
                        MobileHOFRank newRank = newRankGameObj.GetComponent<MobileHOFRank>();
                        newRank.Set(rank);

                        GameObject newNASGameObj = Instantiate(NameAndScorePrefab, ContentParent);
                        MobileHOFNameAndScore newNAS = newNASGameObj.GetComponent<MobileHOFNameAndScore>();
                        newNAS.Set(hof.allTime[i].name, hof.allTime[i].score);
                    }
                }
            });

            // This runs right after GetHOF is called, outside the callback. It parks the strip
            // just past the right edge of WidthRT, so it enters from the right.
            ScrollRT.anchoredPosition = new Vector2(WidthRT.rect.width, ScrollRT.anchoredPosition.y);
            shouldScroll = true;
        }

        private void Update()
        {
            if (shouldScroll)
            {
                // Moves 150 units per second whatever the frame rate. At 60 fps that is 2.5 units
                // per frame.
                ScrollRT.anchoredPosition = new Vector2(ScrollRT.anchoredPosition.x - Time.deltaTime * 150f, ScrollRT.anchoredPosition.y);

                // Wraps once the strip has moved past the left edge by its own full width. For
                // example, with a strip width of 400 and a WidthRT width of 1000, it travels from
                // 1000 to -400, which takes about 9.3 seconds per pass.
                if (ScrollRT.anchoredPosition.x < -ScrollRT.rect.width)
                {
                    ScrollRT.anchoredPosition = new Vector2(WidthRT.rect.width, ScrollRT.anchoredPosition.y);
                }
            }
        }
    }
}
