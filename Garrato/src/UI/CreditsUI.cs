/*
 * Builds and runs the scrolling credits screen. Start parses the special-message text, one "id:
 * message" per line, and the credits text, as colon-separated blocks with a title before the first
 * newline. It makes one prefab per entry. After waitTime, Update scrolls the credits and starts a
 * second image scroll once past a screen threshold. When the end marker reaches its threshold, it
 * waits endTime and then fires onComplete once. Holding the left mouse button speeds scrolling and
 * skips the end wait.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Garrato.UI
{
    public class CreditsUI : MonoBehaviour
    {
        [Header("Credits")]
        public TextAsset textAsset;
        public Transform groupParent;
        public GameObject groupPrefab;

        [Header("Special Message")]
        public TextAsset specialMessageTextAsset;
        public Transform specialMessageParent;
        public GameObject specialMessagePrefab;

        [Header("Misc")]
        public Vector3 scrolling;
        public Transform scrollingObject;
        public Transform scrollingImageObject;
        public float waitTime;
        public Transform endTransform;
        public float endTime;
        public UnityEvent onComplete;

        public float imageWaitDivider = 2;
        public float endScreenDivider = 3;
        public float holdMouseSpeedMultiplier = 3;

        bool triggeredOnComplete = false;
        float startTime;
        float endStartTime;

        void Start()
        {
            var lines = specialMessageTextAsset.text.Split('\n');

            // Going backwards while calling SetAsFirstSibling leaves the entries in file order
            // under the parent.
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                var text = lines[i];

                var splits = text.Split(':');
                // Blank lines, and lines without exactly one colon, are skipped; "A: hello" gives
                // id "A" and message "hello", while "A: b: c" splits three ways and is dropped.
                if (text.Trim().Length != 0 && splits.Length == 2)
                {
                    var idSplit = splits[0].Trim();
                    var messageSplit = splits[1].Trim();

                    GameObject groupGameObject = Instantiate(specialMessagePrefab);
                    // Assigning parent directly keeps the world transform, so the scale is reset
                    // to one afterward.
                    groupGameObject.transform.parent = specialMessageParent;
                    groupGameObject.transform.SetAsFirstSibling();
                    groupGameObject.transform.localScale = Vector3.one;

                    TMP_Text[] texts = groupGameObject.GetComponentsInChildren<TMP_Text>();
                    // The prefab needs at least two TMP_Text components below it; the first gets
                    // the message and the second gets the id.
                    texts[0].text = messageSplit;
                    texts[1].text = idSplit;
                }
            }

            // Each piece between colons becomes a candidate block, and pieces without a newline
            // are skipped.
            var credits = textAsset.text.Split(':');

            for (int i = credits.Length - 1; i >= 0; i--)
            {
                var credit = credits[i];

                if(credit.IndexOf('\n') != -1)
                {
                    var titleSplit = credit.Substring(0, credit.IndexOf('\n'));
                    // Info takes everything after the first newline except the block's final
                    // character; "Art\nA\nB\n" gives title "Art" and info "A\nB".
                    var infoSplit = credit.Substring(credit.IndexOf('\n') + 1, credit.Length - credit.IndexOf('\n') - 2);

                    GameObject groupGameObject = Instantiate(groupPrefab);
                    groupGameObject.transform.parent = groupParent;
                    groupGameObject.transform.SetAsFirstSibling();
                    groupGameObject.transform.localScale = Vector3.one;

                    TMP_Text[] texts = groupGameObject.GetComponentsInChildren<TMP_Text>();
                    // The group prefab likewise needs two TMP_Text components: the title, then the
                    // info.
                    texts[0].text = titleSplit;
                    texts[1].text = infoSplit;
                }
            }

            startTime = Time.time;
        }

        void Update()
        {
            if (Time.time < startTime + waitTime)
            {
                return;
            }
            
            var pressedMouseBool = Input.GetMouseButton(0);
            var speedMultiplier = pressedMouseBool ? holdMouseSpeedMultiplier : 1;

            // Compares the marker's screen-space y with Screen.height / endScreenDivider, a third
            // of the screen by default, and scrolling stops once it is reached.
            if (endTransform.position.y >= Screen.height / endScreenDivider)
            {
                // Zero means the end has not been reached yet, and this records the first time it
                // is.
                if (endStartTime == 0f)
                {
                    endStartTime = Time.time;
                }
                // A held button completes at once, so the division only ever runs with a
                // multiplier of 1.
                if(pressedMouseBool || Time.time >= endStartTime + endTime / speedMultiplier)
                {
                    // The condition stays true on later frames, and this guard makes onComplete
                    // fire only once.
                    if (!triggeredOnComplete)
                    {
                        triggeredOnComplete = true;
                        onComplete?.Invoke();
                    }
                }
            }
            else
            {
                scrollingObject.transform.localPosition += scrolling * Time.deltaTime * speedMultiplier;

                // The image object starts moving only after the scrolling object passes
                // Screen.height / imageWaitDivider, half by default, and then moves at the same
                // rate.
                if(scrollingObject.transform.position.y >= Screen.height / imageWaitDivider)
                {
                    scrollingImageObject.transform.localPosition += scrolling * Time.deltaTime * speedMultiplier;
                }
            }
        }
    }
}
