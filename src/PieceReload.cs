using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WeaponOils
{
    // Lets a piece prefab be rebuilt and re-registered mid-session. ReplacePrefab makes the fresh
    // prefab REPLACE any earlier one of the same name instead of being appended beside it: in the
    // scene's prefab list, in its name-hash lookup and in the build table.
    internal static class PieceReload
    {
        // m_namedPrefabs is private.
        private static readonly FieldInfo NamedField = AccessTools.Field(typeof(ZNetScene), "m_namedPrefabs");

        /// <summary>
        /// Private field; maps each ZDO to its live view.
        /// </summary>
        private static readonly FieldInfo InstancesField = AccessTools.Field(typeof(ZNetScene), "m_instances");

        // Every build table a piece was put in.
        private static readonly HashSet<PieceTable> Tables = new HashSet<PieceTable>();

        public static void ReplacePrefab(ZNetScene scene, GameObject prefab, PieceTable table)
        {
            // Old copies with the same name are removed, and this exact prefab is never
            // duplicated.
            scene.m_prefabs.RemoveAll(p => p != prefab && p != null && p.name == prefab.name);
            if (!scene.m_prefabs.Contains(prefab))
                scene.m_prefabs.Add(prefab);
            ((Dictionary<int, GameObject>)NamedField.GetValue(scene))[prefab.name.GetStableHashCode()] = prefab;
            if (table != null)
            {
                // Null entries left by destroyed prefabs are dropped at the same time.
                table.m_pieces.RemoveAll(p => p == null || p != prefab && p.name == prefab.name);
                if (!table.m_pieces.Contains(prefab))
                    table.m_pieces.Add(prefab);
                // Remembered so that unloading can take the piece out of every table.
                Tables.Add(table);
            }
        }

        // For OilPress.Unload. Only the build menu (every table the piece was ever in) — and
        // deliberately NOT the scene's name→prefab registry, which placed pieces still need.
        public static void UnloadPiece(GameObject prefab, PieceTable table)
        {
            if (prefab == null)
                return;
            if (table != null)
                Tables.Add(table);
            foreach (PieceTable t in Tables)
                t.m_pieces.Remove(prefab);
        }

        // On every placed instance of the prefab, components whose type comes from another assembly
        // but has the same full name in THIS one (an earlier load of the mod) are swapped for fresh
        // ones. Returns how many instances were swapped.
        public static int Reattach(ZNetScene scene, GameObject prefab)
        {
            if (scene == null || prefab == null)
                return 0;
            int hash = prefab.name.GetStableHashCode();
            int count = 0;
            var assembly = typeof(PieceReload).Assembly;
            var instances = (Dictionary<ZDO, ZNetView>)InstancesField.GetValue(scene);
            // A snapshot, because swapping components may change the live dictionary.
            foreach (ZNetView view in instances.Values.ToList())
            {
                // Only instances whose saved prefab hash matches this prefab's name are touched.
                if (view == null || view.GetZDO() == null || view.GetZDO().GetPrefab() != hash)
                    continue;
                bool any = false;
                foreach (MonoBehaviour mb in view.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (mb == null || mb.GetType().Assembly == assembly)
                        continue;
                    // Matched by full name, since the same type from a previous load is a
                    // different Type object.
                    Type t = assembly.GetType(mb.GetType().FullName, false);
                    if (t == null || !typeof(MonoBehaviour).IsAssignableFrom(t))
                        continue;
                    GameObject go = mb.gameObject;
                    // DestroyImmediate, so the old component does not run again this frame.
                    UnityEngine.Object.DestroyImmediate(mb);
                    // The new component starts with default field values; nothing is copied over
                    // from the old one.
                    go.AddComponent(t);
                    any = true;
                }
                if (any)
                    count++;
            }
            return count;
        }
    }
}
