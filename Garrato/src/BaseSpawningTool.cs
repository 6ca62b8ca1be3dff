/*
 * Keeps a square footprint in the XZ plane, set by a position, rotation and scale stored on the
 * component and copied onto its transform, and exposes it as four world-space corners or an
 * enclosing rect. It also caches square render textures by string key at the current mask
 * resolution. Any cached texture whose size no longer matches is recreated, and all of them are
 * released when the component is disabled or destroyed.
 */
using Pinwheel.Griffin;
using UnityEngine;
using System.Collections.Generic;

namespace Garrato
{
    public class BaseSpawningTool : MonoBehaviour 
    {
        [SerializeField] int maskResolution;
        [SerializeField] Vector3 position;
        [SerializeField] Quaternion rotation;
        [SerializeField] Vector3 scale;

        /// <summary>
        /// Render textures keyed by name, reached through TempRt, which creates the dictionary on
        /// first access.
        /// </summary>
        Dictionary<string, RenderTexture> tempRt;
        Texture2D falloffTexture;

        Dictionary<string, RenderTexture> TempRt
        {
            get
            {
                if (tempRt == null)
                    tempRt = new Dictionary<string, RenderTexture>();
                return tempRt;
            }
        }

        public int MaskResolution
        {
            get { return maskResolution; }
            // Rounds to the nearest power of two, then clamps to 1..8192: 1000 becomes 1024, and
            // 20000 becomes 16384, then 8192. Values written straight to the serialized field skip
            // this.
            set { maskResolution = Mathf.Clamp(Mathf.ClosestPowerOfTwo(value), 1, 8192); }
        }

        public Rect Rect
        {
            get
            {
                // Corners come from the stored fields, not the transform. For example, position
                // (100,0,50), scale (10,1,4) and no rotation give x 95..105 and z 48..52.
                Vector3[] quad = new Vector3[4];
                GetQuad(quad);
                return GUtilities.GetRectContainsPoints(quad);
            }
        }

        public Vector3 Position
        {
            get { return position; }
            // Each setter writes both the field and the transform, so moving the transform
            // directly leaves GetQuad and Rect on the old values.
            set { position = value; transform.position = value; }
        }

        public Quaternion Rotation
        {
            get { return rotation; }
            set { rotation = value; transform.rotation = value; }
        }

        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; transform.localScale = value; }
        }

        void OnDisable()
        {
            ReleaseResources();
        }

        void OnDestroy()
        {
            ReleaseResources();
        }

        public Vector3[] GetQuad()
        {
            Matrix4x4 m = Matrix4x4.TRS(Position, Rotation, Scale);
            // These are the corners of a unit square centred on the origin, in order around its
            // edge, so scale x and z become the footprint's width and depth.
            Vector3[] quad = new Vector3[]
            {
            m.MultiplyPoint(new Vector3(-0.5f, 0, -0.5f)),
            m.MultiplyPoint(new Vector3(-0.5f, 0, 0.5f)),
            m.MultiplyPoint(new Vector3(0.5f, 0, 0.5f)),
            m.MultiplyPoint(new Vector3(0.5f, 0, -0.5f)),
            };
            return quad;
        }

        /// <summary>
        /// Writes the same corners into the caller's array, which must hold at least four elements.
        /// </summary>
        public void GetQuad(Vector3[] quad)
        {
            Matrix4x4 m = Matrix4x4.TRS(Position, Rotation, Scale);
            quad[0] = m.MultiplyPoint(new Vector3(-0.5f, 0, -0.5f));
            quad[1] = m.MultiplyPoint(new Vector3(-0.5f, 0, 0.5f));
            quad[2] = m.MultiplyPoint(new Vector3(0.5f, 0, 0.5f));
            quad[3] = m.MultiplyPoint(new Vector3(0.5f, 0, -0.5f));
        }

        void ReleaseResources()
        {
            // Entries stay in the dictionary after release. A destroyed texture compares equal to
            // null in Unity, so GetRenderTexture builds a new one on the next request.
            foreach (RenderTexture rt in TempRt.Values)
            {
                if (rt != null)
                {
                    rt.Release();
                    GUtilities.DestroyObject(rt);
                }
            }
        }

        RenderTexture GetRenderTexture(string key)
        {
            int res = MaskResolution;
            // A missing or destroyed entry gets a new linear ARGB32 texture with clamped wrapping.
            // An existing one of the wrong size is released, destroyed and replaced, so the
            // returned texture is res by res.
            if (!TempRt.ContainsKey(key) || TempRt[key] == null)
            {
                RenderTexture temp = new RenderTexture(res, res, 0, RenderTextureFormat.ARGB32,
                    RenderTextureReadWrite.Linear);
                temp.wrapMode = TextureWrapMode.Clamp;
                TempRt[key] = temp;
            }
            else if (TempRt[key].width != res || TempRt[key].height != res)
            {
                TempRt[key].Release();
                GameObject.DestroyImmediate(TempRt[key]);

                RenderTexture temp = new RenderTexture(res, res, 0, RenderTextureFormat.ARGB32,
                    RenderTextureReadWrite.Linear);
                temp.wrapMode = TextureWrapMode.Clamp;
                TempRt[key] = temp;
            }
            return TempRt[key];
        }
    }
}
