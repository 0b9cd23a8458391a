using UnityEngine;

/// <summary>
/// Marks a field the inspector shows but does not let you edit; it has no effect at run time.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
