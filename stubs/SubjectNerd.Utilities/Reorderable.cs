// Stand-in for the Reorderable inspector attribute (SubjectNerd.Utilities): marks a list field; it has no effect here.
namespace SubjectNerd.Utilities
{
    public class ReorderableAttribute : UnityEngine.PropertyAttribute
    {
    }
}
