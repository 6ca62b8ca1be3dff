using UnityEngine;
using UnityEngine.UI;
namespace Garrato
{
    public class DisplayTime : MonoBehaviour
    {

        public Text timeText;
        private TimeManager m_TODManager;

        /// <summary>
        /// m_TODManager stays null unless a TimeManager is on this same GameObject.
        /// </summary>
        void Start()
        {
            //gets a reference to the attached TimeManager Script
            m_TODManager = GetComponent<TimeManager>();
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
