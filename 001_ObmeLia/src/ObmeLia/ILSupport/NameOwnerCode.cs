namespace ObmeLia.ILSupport
{
    /// <summary>
    /// What a dotted name being read belongs to; chooses the "name expected" message. The order up
    /// to NamedArg indexes the message tables of NameOwnerCodeX; later codes share the dotted-name
    /// message.
    /// </summary>
    public enum NameOwnerCode : byte
    {
        Type,
        Member,
        TypeResolutionScope,
        File,
        Module,
        ManifestResource,
        Field,
        Method,
        Event,
        Property,
        Parameter,
        Local,
        GenericParameter,
        NamedArg,
        None,
        TypeName,
        PdbDocumentName,
        Directive,
    }
}
