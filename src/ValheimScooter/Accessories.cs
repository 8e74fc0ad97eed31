using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    // One non-wheel build slot on the scooter. The accessory is found again from the item's
    // shared name.
    internal sealed class Accessory
    {
        public readonly string Id;              // "sidecar", "row1" — shared-name slug
        public readonly Slot Slot;
        public readonly int Value;
        public readonly string ItemName;
        public readonly string ModelRoot;       // transform in the CG350 model to keep
        public readonly string[] KitParts;
        public int ChopTier;
        public int PickTier;

        // The item's shared name, which selects this accessory.
        public string SharedName => "$cg350_" + Id;

        /// <summary>
        /// By default the accessory can always be removed, and removal does nothing more.
        /// </summary>
        internal Func<ScooterController, Humanoid, bool> CanRemove = (c, u) => true;
        internal Action<ScooterController> OnRemoved = c => { };

        private Accessory(string id, Slot slot, int value, string itemName,
            string modelRoot, params string[] kitParts)
        {
            Id = id;
            Slot = slot;
            Value = value;
            ItemName = itemName;
            ModelRoot = modelRoot;
            KitParts = kitParts;
        }

        public static Accessory ByItem(ItemDrop.ItemData item) =>
            item?.m_shared == null ? null : All.FirstOrDefault(a => a.SharedName == item.m_shared.m_name);
        /// <summary>
        /// A value of 0 means the slot is empty.
        /// </summary>
        public static Accessory In(Slot slot, int value) =>
            value == 0 ? null : All.FirstOrDefault(a => a.Slot == slot && a.Value == value);

        // ---- detaching a build-pack model, leaving the unit itself ------------------
        // The CG350 model is the complete unit, accessories and all.

        // Removes every accessory part, across every accessory, from the model.
        public static void StripAll(GameObject go)
        {
            var parts = new HashSet<string>(All.SelectMany(a => a.KitParts.Prepend(a.ModelRoot)));
            // A destroyed parent takes its children with it, and those entries in the array then
            // compare equal to null, hence the null check.
            foreach (Transform tr in go.GetComponentsInChildren<Transform>(true))
                if (tr != null && parts.Contains(tr.name)) UnityEngine.Object.DestroyImmediate(tr.gameObject);
            // The LOD groups still point at the destroyed renderers, so they are pruned
            // afterwards.
            CleanLods(go);
        }

        public static void CleanLods(GameObject go)
        {
            foreach (var lg in go.GetComponentsInChildren<LODGroup>(true))
            {
                var lods = lg.GetLODs();
                for (int i = 0; i < lods.Length; i++)
                    lods[i].renderers = lods[i].renderers.Where(r => r != null).ToArray();
                lg.SetLODs(lods);
                lg.RecalculateBounds();
            }
        }

        // Registers the carry item for an accessory, with its look cut out of the CG350 model
        // and a rendered icon.
        public static void RegisterItem(Accessory a, ItemConfig cfg, Quaternion iconRotation, Action<ItemDrop.ItemData.SharedData> tweak = null)
        {
            var item = new CustomItem(a.ItemName, "SaddleLox", cfg);
            var go = item.ItemPrefab;
            BuildVisual(a, go);

            var shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_teleportable = true;
            shared.m_maxStackSize = 1;
            // Runs after the defaults, so a tweak can override the teleport and stack settings.
            tweak?.Invoke(shared);

            ItemManager.Instance.AddItem(item);
            // The single rendered icon replaces any icons carried over from the base item.
            shared.m_icons = new[] { RenderManager.Instance.Render(new RenderManager.RenderRequest(go)
                { Rotation = iconRotation, Width = 128, Height = 128 }) };
        }

        private static void BuildVisual(Accessory a, GameObject root)
        {
            // Walks backwards because DestroyImmediate detaches the child at once and shifts the
            // later indices down.
            for (int i = root.transform.childCount - 1; i >= 0; i--)
                UnityEngine.Object.DestroyImmediate(root.transform.GetChild(i).gameObject);
            // Drop the base item's own colliders.
            foreach (Collider c in root.GetComponents<Collider>()) UnityEngine.Object.DestroyImmediate(c);

            var model = Assets.Prefab(ScooterSetup.ModelAsset);
            var visual = UnityEngine.Object.Instantiate(model, root.transform, false);
            visual.name = a.Id + "Visual";
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = model.transform.localRotation;   // keep the unit's lie
            visual.transform.localScale = Vector3.one * ScooterConfig.ModelScale;

            // A model without this transform makes the item registration throw.
            var keep = visual.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == a.ModelRoot)
                ?? throw new Exception("no " + a.ModelRoot + " in the model");
            // Climbs from the kept part up to the model root, deleting every sibling at each
            // level. Only the path to ModelRoot survives, along with everything under ModelRoot
            // itself.
            for (var node = keep; node != null && node != visual.transform; node = node.parent)
            {
                var parent = node.parent;
                for (int i = parent.childCount - 1; i >= 0; i--)
                {
                    Transform sib = parent.GetChild(i);
                    if (sib != node) UnityEngine.Object.DestroyImmediate(sib.gameObject);
                }
            }
            keep.gameObject.SetActive(true);
            CleanLods(visual);
            // The model's colliders and scripts are not wanted on the item.
            foreach (Collider c in visual.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.DestroyImmediate(c);
            foreach (MonoBehaviour mb in visual.GetComponentsInChildren<MonoBehaviour>(true)) UnityEngine.Object.DestroyImmediate(mb);

            // Centre the model on the root, and give the item a bounding box.
            var b = MeshBounds(visual.transform, root.transform);
            // The bounds are measured in root space with the visual at zero, so shifting by minus
            // their centre puts the mesh centre on the root.
            visual.transform.localPosition = -b.center;
            var col = root.AddComponent<BoxCollider>();
            col.center = Vector3.zero;
            // The collider is slightly smaller than the mesh, so a size of 2 gives 1.9.
            col.size = b.size * 0.95f;
        }

        // The mesh bounds under `of`, measured in the space of `space` - mesh extremes only.
        internal static Bounds MeshBounds(Transform of, Transform space, Func<Bounds,bool> keep = null)
        {
            bool any = false;
            var box = new Bounds();
            foreach (var mf in of.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null) continue;
                Bounds lb = mf.sharedMesh.bounds;
                var local = new Bounds();
                // Each bit of i picks a sign per axis, so i = 5 (binary 101) is the corner (+x,
                // -y, +z). The transformed corners give an axis-aligned box in space, which can be
                // looser than the mesh when the mesh is rotated.
                for (int i = 0; i < 8; i++)
                {
                    var c = lb.center + Vector3.Scale(lb.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = space.InverseTransformPoint(mf.transform.TransformPoint(c));
                    if (i == 0) local = new Bounds(p, Vector3.zero); else local.Encapsulate(p);
                }
                if (keep != null && !keep(local)) continue;
                if (!any) { box = local; any = true; }
                else box.Encapsulate(local);
            }
            // If no mesh passes, this is a zero-sized box at the origin.
            return box;
        }

        // ---- the accessory kits -----------------------------------------------------
        public static readonly Accessory Sidecar = new Accessory("sidecar", Slot.Side, 1, "CG350_Sidecar",
            "SidecarRoot", "EjectoPod");

        public static readonly Accessory Row1 = new Accessory("row1", Slot.Front, 1, "CG350_ROW1",
            "BullBarRoot")
        { ChopTier = 2, PickTier = 1 };

        /// <summary>
        /// Static initializers run in source order, so this array must stay below every kit it
        /// lists, or it would hold nulls.
        /// </summary>
        public static readonly Accessory[] All = { Sidecar, Row1 };
    }
}
