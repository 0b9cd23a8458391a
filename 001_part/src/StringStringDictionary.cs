using System;
using System.Collections.Generic;

/// <summary>
/// Scene name to the scene that must be completed first; an empty value means no requirement.
/// </summary>
[Serializable]
public class StringStringDictionary : Dictionary<string, string> {
}
