/*
 * Describes one entry in a browser tree together with the helper that produced it.
 * BrowserNodeCollection builds these entries and drops file entries that the owner's mask rejects.
 */
using System;
using System.Collections.Generic;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.Utils.Browser
{
    public class BrowserNode : CoreNamedDescription
    {
        public string Text { get { return Name; } }
        public string Path { get; private set; }
        public IBrowserHelper Owner { get; private set; }
        public BrowserNodeType Type { get; private set; }

        public BrowserNode(string text, string path, IBrowserHelper owner, BrowserNodeType type)
            : base(text)
        {
            // A null path is stored as an empty string, which the file-system and backup helpers
            // read as their top level.
            Path = path ?? string.Empty;
            Owner = owner;
            Type = type;
        }

        public override int CompareTo(object obj)
        {
            // Against an object that is not a BrowserNode the result is -1. Otherwise nodes are
            // ordered first by BrowserNodeType value and only then by the base comparison.
            int result = -1;
            BrowserNode node = obj as BrowserNode;
            if (node != null)
            {
                result = Type.CompareTo(node.Type);
                if (result == 0)
                    result = base.CompareTo(obj);
            }
            return result;
        }
    }

    public class BrowserNodeCollection : List<BrowserNode>
    {
        public void Add(string text, string path, IBrowserHelper owner, BrowserNodeType type)
        {
            // Only File entries are filtered; folders, media and other types are always added.
            // Adding a BrowserNode object directly goes to List.Add and skips this filter.
            if (type != BrowserNodeType.File || owner.Check(text))
                base.Add(new BrowserNode(text, path, owner, type));
        }
    }
}
