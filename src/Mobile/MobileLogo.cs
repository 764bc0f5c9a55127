/*
 * Collects the active LogoUnit children of two core surfaces at Start, places and colours them,
 * then each frame packs their positions and squared radii into vector arrays passed to the two
 * blob surface materials along with the viewport and a colour. The blob colours follow
 * Theme.CoreColor, which MobileClient sets on every spawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
    public class MobileLogo : MonoBehaviour
    {
        public GameObject CorePrefab;
        public GameObject CharacterPrefab;
        public Image FoodCoreSurface;
        public Image NormalCoreSurface;
        public Image NormalBlobSurface;
        public Image FoodBlobSurface;

        /// <summary>
        /// Assigned in Build, which Start runs; CurrentViewport and UpdateShaders depend on it
        /// afterwards.
        /// </summary>
        private RectTransform ContainerRT;
        /// <summary>
        /// Centred on the origin; example: a 400 by 200 container gives (-200, -100, 200, 100).
        /// </summary>
        public Vector4 CurrentViewport
        {
            get
            {
                return new Vector4(-ContainerRT.sizeDelta.x / 2, -ContainerRT.sizeDelta.y / 2, ContainerRT.sizeDelta.x / 2, ContainerRT.sizeDelta.y / 2);
            }
        }

        private List<LogoUnit> Food = new List<LogoUnit>();
        private List<LogoUnit> Blobs = new List<LogoUnit>();

        public Color BlobColor
        {
            get { return Theme.CoreColor; }
        }

        public Color CoreColor
        {
            // Each channel is scaled to 90 percent, and alpha falls back to the constructor
            // default of 1.
            get {  return new Color(Theme.CoreColor.r * 0.9f, Theme.CoreColor.g * 0.9f, Theme.CoreColor.b * 0.9f); }
        }

        public static Color FoodCoreColor
        {
            get {  return new Color(0.66f, 0.66f, 0.66f); }
        }

        public Color FoodBlobColor
        {
            get {  return GameConstants.FoodCoreColor; }
        }

        private void Start()
        {
            Build();
        }

        private void Update()
        {
            UpdateShaders();
        }

        /// <summary>
        /// Only active children are collected, so toggling a child later does not change the lists;
        /// a child without a LogoUnit adds a null entry.
        /// </summary>
        private void Build()
        {
            Food.Clear();
            Blobs.Clear();

            for (int i = 0; i < FoodCoreSurface.transform.childCount; i++)
            {
                var child = FoodCoreSurface.transform.GetChild(i);
                if (child.gameObject.activeSelf)
                    Food.Add(child.GetComponent<LogoUnit>());
            }

            for (int i = 0; i < NormalCoreSurface.transform.childCount; i++)
            {
                var child = NormalCoreSurface.transform.GetChild(i);
                if (child.gameObject.activeSelf)
                    Blobs.Add(child.GetComponent<LogoUnit>());
            }

            ContainerRT = GetComponent<RectTransform>();
            NormalBlobSurface.material = Materials.NewLogoBlobMaterial;
            FoodBlobSurface.material = Materials.NewLogoBlobMaterial;

            // Food
            foreach (var f in Food)
                UpdateCore(f, FoodCoreColor);

            // Fungi
            foreach (var b in Blobs)
                UpdateCore(b, CoreColor);
        }

        private void UpdateCore(LogoUnit unit, Color color)
        {
            unit.RectTransform.anchoredPosition = new Vector2(unit.x, unit.y);
            unit.Color = color;
        }

        /// <summary>
        /// Sized for eight groups of three vectors, which holds at most 32 units per list in
        /// packALot.
        /// </summary>
        private Vector4[] foodBlobs = new Vector4[4 * 6];
        private Vector4[] normalBlobs = new Vector4[4 * 6];
        
        private void UpdateShaders()
        {
            var normalBlobMaterial = NormalBlobSurface.material;
            var foodBlobMaterial = FoodBlobSurface.material;

            normalBlobMaterial.SetVector("viewport", CurrentViewport);
            foodBlobMaterial.SetVector("viewport", CurrentViewport);

            // The viewport is symmetric, so this centre always works out to (0, 0).
            normalBlobMaterial.SetVector("center", 0.5f * new Vector2(CurrentViewport.x + CurrentViewport.z, CurrentViewport.y + CurrentViewport.w));
            foodBlobMaterial.SetVector("center", 0.5f* new Vector2(CurrentViewport.x + CurrentViewport.z, CurrentViewport.y + CurrentViewport.w));

            int foodIndex = packALot(Food, ref foodBlobs);
            int normalIndex = packALot(Blobs, ref normalBlobs);

            normalBlobMaterial.SetVectorArray("v", normalBlobs);
            normalBlobMaterial.SetInt("c", normalIndex);
            normalBlobMaterial.color = BlobColor;

            foodBlobMaterial.SetVectorArray("v", foodBlobs);
            foodBlobMaterial.SetInt("c", foodIndex);
            foodBlobMaterial.color = FoodBlobColor;
        }

        /// <summary>
        /// Packs units four at a time into groups of three vectors: positions of units 0 and 1,
        /// positions of units 2 and 3, then the four squared radii. Example: six units fill
        /// v[0..2], then v[3] and v[5] for units 4 and 5, with v[5].z and .w zeroed, and the method
        /// returns 6; an empty list writes nothing and returns 1.
        /// </summary>
        private int packALot(List<LogoUnit> composite, ref Vector4[] v)
        {
            int n = composite.Count;
            int nNodes = 0;
            int vRadius = 0;
            int vr = 0;

            while (nNodes < n)
            {
                int v0 = vr;
                int v1 = vr + 1;
                vRadius = vr + 2;

                int ns = 0;

                while (true)
                {
                    var node = composite[nNodes];

                    // Each group starts at a multiple of four units, so this remainder gives the
                    // slot within the current group.
                    ns = nNodes % 4;
                    switch (ns) {
                        case 0:
                            v[v0].x = node.x;
                            v[v0].y = node.y;

                            v[vRadius].x = node.GetRadiusSquared();
                            break;
                        case 1:
                            v[v0].z = node.x;
                            v[v0].w = node.y;

                            v[vRadius].y = node.GetRadiusSquared();
                            break;
                        case 2:
                            v[v1].x = node.x;
                            v[v1].y = node.y;

                            v[vRadius].z = node.GetRadiusSquared();
                            break;
                        case 3:
                            v[v1].z = node.x;
                            v[v1].w = node.y;

                            v[vRadius].w = node.GetRadiusSquared();
                            // The base index moves to the next group only once all four slots are
                            // filled.
                            vr += 3;
                            break;
                    }

                    nNodes++;

                    // Leaves the group when its fourth slot is filled or the list runs out.
                    if (!(ns < 3 && nNodes < composite.Count))
                        break;
                }

                // Zeroes the radii of unused slots in a partial last group; their position entries
                // keep whatever values they already held.
                switch (ns)
                {
                    case 0:
                        v[vRadius].y = 0;
                        v[vRadius].z = 0;
                        v[vRadius].w = 0;
                        break;
                    case 1:
                        v[vRadius].z = 0;
                        v[vRadius].w = 0;
                        break;
                    case 2:
                        v[vRadius].w = 0;
                        break;
                }
            }

            // The count of vectors in use, passed to the shader alongside the array.
            return vRadius + 1;
        }
    }
}
