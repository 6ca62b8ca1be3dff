/*
 * Describes the area an AI package works within and turns it into a concrete shape for containment
 * tests, random sampling and debug drawing. GetArea turns the position type into a shape. Absolute
 * or spawn-relative settings give a box or sphere from the inline fields. IdleRadius gives a
 * vertical cylinder around the spawn point, and Home or VolumeRecord give a box copied from a
 * volume record's transform. IsInArea and both gizmo drawers call GetArea each time, so every
 * query builds a new shape from the current record state.
 */
using System;
using UnityEngine;
using Drawing;
using Garrato.RecordSystem;


namespace Garrato.AI
{
    [System.Serializable]
    public class PackageArea
    {
        /// <summary>
        /// Shape built by GetArea; each subclass pairs a membership test with a random point
        /// generator over the same region.
        /// </summary>
        public abstract class PackageAreaLocation
        {
            public abstract bool InArea( Vector3 testPosition );
            public abstract Vector3 RandomPointInside();
        }

        public class PackageAreaBox : PackageAreaLocation
        {
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale;

            public override bool InArea( Vector3 testPosition )
            {
                // Moves the test point into the box's local space, where the box is the unit cube
                // at the origin; with scale (4,2,4), a world offset of (1.5,0,0) maps to 0.375 and
                // is inside.
                Matrix4x4 matrix = Matrix4x4.TRS( this.position, Quaternion.Euler( this.rotation ), this.scale );
                testPosition = matrix.inverse.MultiplyPoint( testPosition );
                Bounds bounds = new Bounds( Vector3.zero, Vector3.one );

                return bounds.Contains( testPosition );
            }

            public override Vector3 RandomPointInside() {
                // Samples from -0.5 to 0.5 on each axis, matching the unit cube used by InArea.
                Vector3 position = new Vector3(
                    UnityEngine.Random.Range( -0.5f, 0.5f ),
                    UnityEngine.Random.Range( -0.5f, 0.5f ),
                    UnityEngine.Random.Range( -0.5f, 0.5f )
                );

                // The same TRS matrix as InArea maps the local sample out to world space, so it is
                // scaled, rotated, then offset.
                Matrix4x4 matrix = Matrix4x4.TRS( this.position, Quaternion.Euler( this.rotation ), this.scale );
                return matrix.MultiplyPoint( position );
            }
        }

        public class PackageAreaSphere : PackageAreaLocation
        {
            public Vector3 position;
            public float radius;

            public override bool InArea( Vector3 testPosition )
            {
                // Strict less-than, so a point exactly on the surface is outside and a zero radius
                // contains nothing.
                return Vector3.Distance( testPosition, this.position ) < this.radius;
            }

            public override Vector3 RandomPointInside() {
                return this.position + UnityEngine.Random.insideUnitSphere * this.radius;
            }
        }

        public class PackageAreaCylinder : PackageAreaLocation
        {
            public Vector3 position;
            public float radius;

            public override bool InArea( Vector3 testPosition )
            {
                // Height is ignored, so the cylinder is unbounded vertically; a point 100 units
                // above the centre is still inside.
                return Vector3.Distance(
                    new Vector3( testPosition.x, 0f, testPosition.z ),
                    new Vector3( this.position.x, 0f, this.position.z )
                ) < this.radius;
            }

            public override Vector3 RandomPointInside() {
                // Dropping y from a unit-sphere sample gives a point inside the unit disc, kept at
                // the centre's height.
                Vector3 random = UnityEngine.Random.insideUnitSphere;
                Vector3 position = new Vector3( random.x, 0f, random.z );
                return this.position + position * this.radius;
            }
        }

        /// <summary>
        /// Chooses only the inline shape; cylinders come solely from IdleRadius.
        /// </summary>
        public enum PackageAreaType
        {
            Box,
            Sphere
        }

        public enum PackageAreaPositionType
        {
            Absolute,
            Relative,
            Home,
            VolumeRecord,
            IdleRadius
        }

        /// <summary>
        /// Absolute and Relative use the inline fields below; Home, VolumeRecord and IdleRadius
        /// take their shape from records.
        /// </summary>
        public PackageAreaPositionType positionType = PackageAreaPositionType.Relative;

        public Vector3 position;
        /// <summary>
        /// Scale and rotation are used only by the Box area type.
        /// </summary>
        public Vector3 scale;
        public Vector3 rotation;
        /// <summary>
        /// Used only for the Sphere area type; IdleRadius reads its radius from character data.
        /// </summary>
        public float radius = 10f;

        public PackageAreaType areaType = PackageAreaType.Sphere;

        public RecordReference volumeRecord;
        /// <summary>
        /// Created on the first VolumeRecord lookup and reused afterwards.
        /// </summary>
        private CachedRecordReference<VolumeRecord> cachedVolumeRecord;

        public bool IsInArea( Vector3 position, NonPlayerCharacter character )
        {
            // The character's record must be an NPCRecord; its spawn point anchors the Relative
            // and IdleRadius shapes.
            return this.IsInArea( position, ( (NPCRecord)character.Record ).SpawnPoint.position, character.Record );
        }

        public bool IsInArea( Vector3 position, Vector3 spawnPosition, CharacterRecord characterRecord )
        {
            PackageAreaLocation area = this.GetArea( spawnPosition, characterRecord );
            // A null area, such as a missing volume record, counts as outside.
            return area != null && area.InArea( position );
        }

        public PackageAreaLocation GetArea( Vector3 spawnPosition, CharacterRecord characterRecord )
        {
            switch ( this.positionType )
            {
                case PackageAreaPositionType.Absolute:
                case PackageAreaPositionType.Relative:
                    switch ( this.areaType )
                    {
                        case ( PackageAreaType.Box ):
                            PackageAreaBox box = new PackageAreaBox();
                            box.position = this.position;
                            box.scale = this.scale;
                            box.rotation = this.rotation;

                            // Relative only translates by the spawn point, with rotation and scale
                            // left in world axes; position (0,0,5) with spawn (10,0,0) centres the
                            // box at (10,0,5).
                            if ( this.positionType == PackageAreaPositionType.Relative ) {
                                box.position += spawnPosition;
                            }

                            return box;
                        case ( PackageAreaType.Sphere ):
                            PackageAreaSphere sphere = new PackageAreaSphere();
                            sphere.position = this.position;
                            sphere.radius = this.radius;

                            if ( this.positionType == PackageAreaPositionType.Relative ) {
                                sphere.position += spawnPosition;
                            }

                            return sphere;
                        default:
                            return null;
                    }
                // Centred on the spawn point. The radius comes from
                // live instance data in play mode and from stored data in the editor.
                case ( PackageAreaPositionType.IdleRadius ):
                    PackageAreaCylinder cylider = new PackageAreaCylinder();
                    cylider.position = spawnPosition;
                    cylider.radius = Application.isPlaying
                        ? characterRecord.InstancedCharacterData.idleRadius.Get()
                        : characterRecord.StoredCharacterData.idleRadius.Get();
                    return cylider;
                default:
                    VolumeRecord record = null;

                    // Home looks the record up on each call, while VolumeRecord goes through the
                    // cached reference.
                    if ( this.positionType == PackageAreaPositionType.Home ) {
                        record = characterRecord.GetHomeRecordRuntime();
                    }
                    else {
                        if ( this.cachedVolumeRecord == null ) {
                            this.cachedVolumeRecord = new ( this.volumeRecord );
                        }

                        record = this.cachedVolumeRecord.Record;
                    }

                    if ( record != null )
                    {
                        // Copies the volume's transform, with rotation turned into Euler angles as
                        // PackageAreaBox expects.
                        PackageAreaBox box = new PackageAreaBox();
                        box.position = record.transform.position;
                        box.scale = record.transform.scale;
                        box.rotation = record.transform.rotation.eulerAngles;
                        return box;
                    }
                    // With no record the switch falls through to the null return.
                    break;
            }

            return null;
        }

        /// <summary>
        /// In-game drawing of the resolved shape; a zero-radius cylinder draws nothing.
        /// </summary>
        public void DrawRuntimeGizmo( Vector3 spawnPoint, CharacterRecord characterRecord, Color color )
        {
            PackageAreaLocation area = this.GetArea( spawnPoint, characterRecord );

            if ( area == null ) {
                return;
            }

            if ( area is PackageAreaBox )
            {
                PackageAreaBox areaBox = (PackageAreaBox)area;
                Draw.ingame.WireBox(
                    areaBox.position,
                    Quaternion.Euler( areaBox.rotation ),
                    areaBox.scale,
                    color
                );
            }

            if ( area is PackageAreaSphere )
            {
                PackageAreaSphere areaSphere = (PackageAreaSphere)area;
                Draw.ingame.WireSphere(
                    areaSphere.position,
                    areaSphere.radius,
                    color
                );
            }

            if ( area is PackageAreaCylinder )
            {
                PackageAreaCylinder areaCylider = (PackageAreaCylinder)area;

                if ( areaCylider.radius == 0 ) {
                    return;
                }

                Draw.ingame.CircleXZ( areaCylider.position, areaCylider.radius, color );
                // Draws the cylinder 20 radii tall, centred on the spawn height, to show the
                // unbounded height InArea uses; radius 3 spans 30 up and 30 down.
                Draw.ingame.WireCylinder(
                    areaCylider.position + Vector3.up * areaCylider.radius * 10,
                    areaCylider.position + Vector3.down * areaCylider.radius * 10,
                    areaCylider.radius,
                    color
                );
            }
        }

        /// <summary>
        /// Editor variant that also labels the shape with name at its centre.
        /// </summary>
        public void DrawEditorGizmo( Vector3 spawnPoint, CharacterRecord characterRecord, Color color, string name )
        {
            PackageAreaLocation area = this.GetArea( spawnPoint, characterRecord );

            if ( area == null ) {
                return;
            }

            Vector3 namePosition = Vector3.zero;

            if ( area is PackageAreaBox )
            {
                PackageAreaBox areaBox = (PackageAreaBox)area;
                // Draws the unit cube under the box's TRS matrix, the same local space InArea
                // tests against.
                Draw.PushMatrix( Matrix4x4.TRS( areaBox.position, Quaternion.Euler( areaBox.rotation ), areaBox.scale ) );
                Draw.WireBox( Vector3.zero, Vector3.one, color );
                Draw.PopMatrix();
                namePosition = areaBox.position;
            }

            if ( area is PackageAreaSphere )
            {
                PackageAreaSphere areaSphere = (PackageAreaSphere)area;
                Draw.WireSphere( areaSphere.position, areaSphere.radius, color );
                namePosition = areaSphere.position;
            }

            if ( area is PackageAreaCylinder )
            {
                PackageAreaCylinder areaCylider = (PackageAreaCylinder)area;
                Draw.CircleXZ( areaCylider.position, areaCylider.radius, color );
                // Subtracting down gives the top end and subtracting up the bottom, so the span
                // matches the runtime gizmo.
                Draw.WireCylinder(
                    areaCylider.position - Vector3.down * areaCylider.radius * 10,
                    areaCylider.position - Vector3.up * areaCylider.radius * 10,
                    areaCylider.radius,
                    color
                );
                namePosition = areaCylider.position;
            }

            // A shape centred exactly at the world origin gets no label, since the zero vector
            // doubles as the unset marker.
            if ( namePosition != Vector3.zero && ! string.IsNullOrEmpty( name ) ) {
                Draw.Label2D( namePosition, name, color );
            }

            Gizmos.color = Color.white;
        }
    }
}
