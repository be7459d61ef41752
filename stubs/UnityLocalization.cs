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

        /// <summary>
        /// Shows the referenced entry in the text component beside it. With no string tables here,
        /// the entry's key is shown, followed by its arguments.
        /// </summary>
        public void RefreshString()
        {
            TMPro.TextMeshProUGUI text = GetComponent<TMPro.TextMeshProUGUI>();
            if (text == null)
                return;
            IList<object> arguments = StringReference.Arguments;
            text.text = arguments != null && arguments.Count > 0
                ? $"{StringReference.TableEntryReference} ({string.Join(", ", arguments)})"
                : StringReference.TableEntryReference;
        }
    }
}
