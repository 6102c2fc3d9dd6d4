namespace HashiramaMod.Modules.Characters
{
    /// <summary>
    /// Where items show on a survivor's model. A survivor without item displays gives none.
    /// </summary>
    public abstract class ItemDisplaysBase
    {
    }
}
