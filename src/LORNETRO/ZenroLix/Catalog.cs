using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORNETRO.ZenroLix
{
    /// <summary>
    /// Every item the mod adds: its id, its spec and how to build its model.
    /// </summary>
    internal static class Catalog
    {
        public static readonly List<ItemSpec> Items = new List<ItemSpec>();
        /// <summary>
        /// Ids match regardless of case. A repeated id is listed twice in Items, but Get returns
        /// the later spec.
        /// </summary>
        private static readonly Dictionary<string, ItemSpec> ById =
            new Dictionary<string, ItemSpec>(StringComparer.OrdinalIgnoreCase);

        public static void Add(ItemSpec s)
        {
            Items.Add(s);
            ById[s.Id] = s;
        }

        /// <summary>
        /// A null or empty id gives null.
        /// </summary>
        public static ItemSpec Get(string id) =>
            string.IsNullOrEmpty(id) || !ById.TryGetValue(id, out var s) ? null : s;

        /// <summary>Builds the template of every spec that has none yet.</summary>
        public static void BuildTemplates()
        {
            foreach (var s in Items)
            {
                // Built specs are skipped, so calling again only retries those that threw or
                // returned null.
                if (s.Template != null) continue;
                if (s.BuildModel == null) continue;
                try
                {
                    // Unparented templates go under Models.Root. A failure is logged and the rest
                    // still build.
                    s.Template = s.BuildModel();
                    if (s.Template != null && s.Template.transform.parent == null)
                        s.Template.transform.SetParent(Models.Root, false);
                }
                catch (Exception e) { Kit.Log?.Error($"Couldn't build the {s.Name} model: {e.Message}"); }
            }
        }
    }
}
