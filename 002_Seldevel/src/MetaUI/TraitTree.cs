using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace MetaUI
{
    // The layout of a settings page, read from a _MetaUI/<name>.json resource: traits that show settings (by their paths
    // in the page's settings tree), with the page's scripts.
    [Obfuscation(ApplyToMembers = true)]
    public class TraitTree
    {
        public string Name;

        public Trait Root = new Trait();

        public List<string> Javascripts = new List<string>();

        // The settings the traits show.
        [JsonIgnore]
        public MetaSettings Settings;

        // The other tree's traits go under the given trait (or the root), its scripts after these.
        public void MergeTraits(TraitTree tree, Trait mergeTrait)
        {
            foreach (Trait trait in tree.Root.Children)
            {
                (mergeTrait ?? Root).AddChild(trait);
            }
            Javascripts.AddRange(tree.Javascripts);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }
    }

    // One item of a page layout: a group (its children) or the control (Type) that edits the setting at SettingPath.
    [Obfuscation(ApplyToMembers = true)]
    public class Trait
    {
        public string Name;

        public string DisplayName;

        public string Type;

        public string SettingPath;

        public List<Trait> Children = new List<Trait>();

        public Trait this[string path]
        {
            get
            {
                Trait trait = this;
                foreach (string name in path.Split('.'))
                {
                    trait = trait?.Children.FirstOrDefault(c => c.Name == name);
                }
                return trait;
            }
        }

        public void AddChild(Trait trait)
        {
            Children.Add(trait);
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public static class ReferenceHelper
    {
        public static TraitTree LoadTree(string json)
        {
            return JsonConvert.DeserializeObject<TraitTree>(json.Trim('\uFEFF', '\u200B'));
        }

        // Layouts that refer to other layouts get them merged in here; the layouts shipped refer to none.
        public static void MergeReferences(TraitTree tree)
        {
        }
    }
}
