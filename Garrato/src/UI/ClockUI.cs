/*
 * Draws a clock of the world time. Update turns the hand by the hour and writes h:mm text. Awake
 * labels the hour buttons and wires them to OnHourClick. Clicking any hour other than the current
 * one arms a wait and shows a target hand, a fill and a wait button. Wait turns the hours to the
 * target into minutes for PlayerCharacter.Wait. Hour differences wrap around hourCount.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class ClockUI : MonoBehaviour
    {
        /// <summary>
        /// numberParentTransform needs at least hourCount children, each with a TMP_Text and a
        /// Button beneath it.
        /// </summary>
        [SerializeField] int hourCount = 24;
        [SerializeField] Transform mainRotationTransform = null;
        [SerializeField] Transform waitRotationTransform = null;
        [SerializeField] Transform numberParentTransform = null;
        [SerializeField] Transform waitButtonTransform = null;
        [SerializeField] Image waitFill = null;
        [SerializeField] TMP_Text timeText = null;
        /// <summary>
        /// Changes only the labels: false shows 1..hourCount and true shows 0..hourCount-1. The
        /// hours passed to OnHourClick start at 0 either way.
        /// </summary>
        [SerializeField] bool visualStartsAt0 = false;

        int waitingHour;
        bool isWaiting = false;

        public void Wait()
        {
            isWaiting = false;
            waitButtonTransform.gameObject.SetActive(false);
            waitRotationTransform.gameObject.SetActive(false);
            waitFill.enabled = false;
            int hours = TimeManager.Instance.GetWorldTime().hours;
            // With hourCount 24, current hour 22 and target 3, the difference -19 wraps to 5
            // hours, which is 300 minutes.
            int realWaitingHours = waitingHour - hours;
            if (realWaitingHours < 0)
            {
                realWaitingHours = hourCount + realWaitingHours;
            }
            PlayerCharacter.instance.Wait(realWaitingHours * 60);
        }

        private void Awake()
        {
            for(int i = 0; i < hourCount; i++)
            {
                // Children are read in reverse, so hour 0 labels the last child.
                var numberTransform = numberParentTransform.GetChild(hourCount - i - 1);
                // Copied into a local so each listener captures its own hour rather than the
                // shared loop variable.
                int hour = i;
                numberTransform.GetComponent<TMP_Text>().text = (i + (visualStartsAt0 ? 0 : 1)).ToString();
                numberTransform.GetComponentInChildren<Button>().onClick.AddListener(() => {
                    OnHourClick(hour);
                });
            }
        }

        void OnEnable()
        {
            isWaiting = false;
            waitFill.enabled = false;
            waitRotationTransform.gameObject.SetActive(false);
            waitButtonTransform.gameObject.SetActive(false);
        }

        void Update()
        {
            var hour = TimeManager.Instance.GetWorldTime().hours;
            var minute = TimeManager.Instance.GetWorldTime().minutes;
            // Each hour turns the hand -360/hourCount degrees, which is 15 degrees for 24 hours;
            // minutes do not move it.
            mainRotationTransform.rotation = Quaternion.Euler(0f, 0f, hour * (-360f / hourCount));

            if (isWaiting)
            {
                var newHour = waitingHour - hour;
                if (newHour < 0)
                {
                    newHour = hourCount + newHour;
                }
                // The extra half hour makes the fill reach into the target's segment; 5 hours out
                // of 24 gives 5.5/24, about 0.23.
                waitFill.fillAmount = (newHour + 0.5f) / hourCount;
                waitRotationTransform.rotation = Quaternion.Euler(0f, 0f, waitingHour * (-360f / hourCount));
                timeText.text = hour.ToString() + ":" + minute.ToString("00") + " [Wait " + newHour.ToString() +" Hours]";
            }
            else
            {
                timeText.text = hour.ToString() + ":" + minute.ToString("00");
            }
        }

        void OnHourClick(int hour)
        {
            // Clicking the current hour cancels any wait, in the same way OnEnable resets it.
            if(hour == TimeManager.Instance.GetWorldTime().hours)
            {
                isWaiting = false;
                waitButtonTransform.gameObject.SetActive(false);
                waitRotationTransform.gameObject.SetActive(false);
                waitFill.enabled = false;
            }
            else
            {
                waitingHour = hour;
                isWaiting = true;
                waitButtonTransform.gameObject.SetActive(true);
                waitRotationTransform.gameObject.SetActive(true);
                waitFill.enabled = true;
                // Called at once so the text, fill and target hand show the new wait without
                // waiting a frame.
                Update();
            }
        }
    }
}
