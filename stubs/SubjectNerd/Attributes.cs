// Stand-in for SubjectNerd's inspector attributes (namespace SubjectNerd.Utilities): marks only, read by the editor.
using UnityEngine;

namespace SubjectNerd.Utilities
{
    public class ReorderableAttribute : PropertyAttribute { }

    public class EditScriptableAttribute : PropertyAttribute { }
}
