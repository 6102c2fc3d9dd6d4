using UnityEngine;

namespace HashiramaMod.Modules.Characters
{
    /// <summary>
    /// One renderer of the model: the ChildLocator name of its object and the material it wears.
    /// </summary>
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }
}
