/*
 * Drives the legacy messaging calls by hand from a Unity component: AddListener and RemoveListener
 * subscribe and unsubscribe OnTrigger for TestMessage, and Trigger sends a TestMessage wrapping
 * the given string, which OnTrigger logs when it receives one.
 */
using UnityEngine;

namespace Garrato
{
    public class MessageSystemTester : MonoBehaviour
    {
        public class TestMessage : MessageBase
        {
            public string data;

            public TestMessage(string data)
            {
                this.data = data;
            }
        }
        
        public void AddListener()
        {
            MessagingSystem.AddLegacyListener<TestMessage>(OnTrigger);
        }
        
        public void RemoveListener()
        {
            MessagingSystem.RemoveLegacyListener<TestMessage>(OnTrigger);    
        }

        public void Trigger(string data)
        {
            MessagingSystem.SendLegacyMessage(new TestMessage(data));
        }

        private void OnTrigger(TestMessage message)
        {
            Debug.Log("DATA: " + message.data);
        }
    }
}
