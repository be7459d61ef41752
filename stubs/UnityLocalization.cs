// Stand-in for Unity's Localization package: a localized string reference and the component that shows it.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Localization
{
    public class LocalizedString
    {
        public string TableReference { get; private set; }

        public string TableEntryReference { get; private set; }

        public IList<object> Arguments { get; set; }

        public void SetReference(string table, string entry)
        {
            TableReference = table;
            TableEntryReference = entry;
        }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; } = new LocalizedString();

        /// <summary>How many times the shown string was refreshed from its reference.</summary>
        public int Refreshes { get; private set; }

        public void RefreshString() => Refreshes++;
    }
}
