/*
 * Keeps an ordered list of active input contexts, fed by InputPanelContextMessage, and rebuilds
 * the panel's rows after every change. Each rebuild destroys every row under listRoot and creates
 * one prefab row per option, going through the contexts in list order. The background image is
 * enabled only while at least one option exists.
 */
using System.Collections.Generic;
using UnityEngine;
using Garrato.Utility;
using TMPro;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class InputPanelUI : MonoBehaviour
    {
        [SerializeField] private Transform listRoot;
        [SerializeField] private GameObject prefab;
        [SerializeField] private Image imageIfVisible;

        List<InputPanelContext> contextStack = new List<InputPanelContext>();
        
        private void Awake() {
            MessagingSystem.AddLegacyListener<InputPanelContextMessage>(OnMessage);
            imageIfVisible.enabled = false;
        }

        private void OnDestroy() {
            MessagingSystem.RemoveLegacyListener<InputPanelContextMessage>(OnMessage);
        }

        private void OnMessage(InputPanelContextMessage message) {
            if(message.add) {
                AddContext(message.context);
            } else {
                RemoveContext(message.context);
            }
        }

        public void AddContext(InputPanelContext context) {
            // Removing before adding moves a context that is already listed to the end instead of
            // listing it twice. Remove on an absent context does nothing.
            contextStack.Remove(context);
            contextStack.Add(context);
            UpdateContext();
        }

        public void RemoveContext(InputPanelContext context) {
            contextStack.Remove(context);
            UpdateContext();
        }

        private void UpdateContext() {
            for (int i = 0; i < listRoot.childCount; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, so childCount does not
                // shrink during this loop.
                Destroy(listRoot.GetChild(i).gameObject);
            }

            int optionCount = 0;
            if(contextStack.Count == 0) {
                imageIfVisible.enabled = false;
                return;
            }

            foreach(var context in contextStack) {
                foreach(var option in context.options) {
                    GameObject go = Instantiate(prefab, listRoot);
                    go.GetComponent<InputPanelOptionUI>().Init(option);
                    ++optionCount;
                }
            }
            // A context with an empty option list adds no rows. If every listed context is empty,
            // the image stays hidden even though the list is not empty.
            imageIfVisible.enabled = optionCount == 0 ? false : true;
        }
    }
}
