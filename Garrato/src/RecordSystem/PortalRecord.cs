/*
 * Portal instance linked to another portal through a record reference. GetConnectedLocation
 * resolves the link and builds a location from the linked portal's transform. Copy shares the same
 * reference object.
 */
using System;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class PortalRecord : InstanceRecord
    {
        public string friendlyName;
        public RecordReference connectedPortal;
        public bool isAccessable = true;
        public bool hideOnMap;

        public RecordReference ConnectedPortalReference { get { return connectedPortal; } }

        public override string GetFriendlyName()
        {
            return friendlyName;
        }

        /// <summary>
        /// Returns null when there is no link or the referenced record cannot be found.
        /// </summary>
        public PortalLocation GetConnectedLocation()
        {
            if (connectedPortal == null)
                return null;

            // The referenced record must be a PortalRecord; any other type makes this cast throw.
            var portalRec = (PortalRecord)connectedPortal.GetRecord();
            if (portalRec == null)
                return null;

            // The map ID goes through PortalLocation's constructor, so map data is resolved only
            // in play mode.
            return new PortalLocation(portalRec.transform.position, portalRec.transform.rotation, portalRec.transform.mapID);
        }

        public override bool EnableReverseProxy() => true;

        public override Record Copy()
        {
            PortalRecord newRecord = (PortalRecord)Activator.CreateInstance(this.GetType());
            newRecord.id = this.id;
            newRecord.label = this.label;
            newRecord.transform = this.transform.Copy();
            newRecord.connectedPortal = this.connectedPortal;
            newRecord.isAccessable = this.isAccessable;
            newRecord.friendlyName = friendlyName;
            newRecord.hideOnMap = this.hideOnMap;

            return newRecord;
        }
    }
}
