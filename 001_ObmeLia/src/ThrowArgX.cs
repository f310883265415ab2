/// <summary>
/// Converts a ThrowArg value into a string equal to that member's identifier, using a single switch
/// that returns a fixed literal for each listed member. Callers use it as an extension method, as
/// in arg.GetName(). A value the switch doesn't list gets no fallback name; it goes to
/// Error.ArgumentOutOfRangeException_Enum, whose result is thrown. MinValue and MaxValue name the
/// first and last members the switch handles.
/// </summary>
internal static class ThrowArgX
{
    /// <summary>
    /// These are declared const, so every use is compiled in as the literal enum value, and code
    /// that refers to them must be rebuilt if the pair changes.
    /// </summary>
    public const ThrowArg MinValue = ThrowArg.value;
    public const ThrowArg MaxValue = ThrowArg.output;
    [System.Runtime.CompilerServices.SkipLocalsInit]
    public static string GetName( this ThrowArg value )
    {
        // Each case returns the member's identifier exactly, so the result matches what nameof
        // gives for that member. A new ThrowArg member needs its own case here, or GetName throws
        // for it.
        switch (value)
        {
            case ThrowArg.value: return "value";
            case ThrowArg.valueIndex: return "valueIndex";
            case ThrowArg.a: return "a";
            case ThrowArg.b: return "b";
            case ThrowArg.o: return "o";
            case ThrowArg.obj: return "obj";
            case ThrowArg.comparand: return "comparand";
            case ThrowArg.comparandIndex: return "comparandIndex";
            case ThrowArg.array: return "array";
            case ThrowArg.source: return "source";
            case ThrowArg.destination: return "destination";
            case ThrowArg.sourceIndex: return "sourceIndex";
            case ThrowArg.sourceCount: return "sourceCount";
            case ThrowArg.destinationIndex: return "destinationIndex";
            case ThrowArg.other: return "other";
            case ThrowArg.collection: return "collection";
            case ThrowArg.list: return "list";
            case ThrowArg.name: return "name";
            case ThrowArg.path: return "path";
            case ThrowArg.fileName: return "fileName";
            // The @ prefix only lets a C# keyword serve as an identifier, so the returned text is
            // "file" without it; field and delegate follow the same rule.
            case ThrowArg.@file: return "file";
            case ThrowArg.destFile: return "destFile";
            case ThrowArg.directory: return "directory";
            case ThrowArg.writer: return "writer";
            case ThrowArg.reader: return "reader";
            case ThrowArg.count: return "count";
            case ThrowArg.length: return "length";
            case ThrowArg.index: return "index";
            case ThrowArg.startIndex: return "startIndex";
            case ThrowArg.arrayIndex: return "arrayIndex";
            case ThrowArg.indexA: return "indexA";
            case ThrowArg.indexB: return "indexB";
            case ThrowArg.capacity: return "capacity";
            case ThrowArg.maxCapacity: return "maxCapacity";
            case ThrowArg.type: return "type";
            case ThrowArg.asm: return "asm";
            case ThrowArg.key: return "key";
            case ThrowArg.@field: return "field";
            case ThrowArg.method: return "method";
            case ThrowArg.asmResolver: return "asmResolver";
            case ThrowArg.resolver: return "resolver";
            case ThrowArg.module: return "module";
            case ThrowArg.lib: return "lib";
            case ThrowArg.asmDef: return "asmDef";
            case ThrowArg.comparer: return "comparer";
            case ThrowArg.comparison: return "comparison";
            case ThrowArg.current: return "current";
            case ThrowArg.converter: return "converter";
            case ThrowArg.label: return "label";
            case ThrowArg.objArray: return "objArray";
            case ThrowArg.replacement: return "replacement";
            case ThrowArg.createValueCallback: return "createValueCallback";
            case ThrowArg.kind: return "kind";
            case ThrowArg.start: return "start";
            case ThrowArg.end: return "end";
            case ThrowArg.@delegate: return "delegate";
            case ThrowArg.identifier: return "identifier";
            case ThrowArg.version: return "version";
            case ThrowArg.options: return "options";
            case ThrowArg.flag: return "flag";
            case ThrowArg.flags: return "flags";
            case ThrowArg.evt: return "evt";
            case ThrowArg.src: return "src";
            case ThrowArg.dst: return "dst";
            case ThrowArg.stream: return "stream";
            case ThrowArg.format: return "format";
            case ThrowArg.item: return "item";
            case ThrowArg.code: return "code";
            case ThrowArg.action: return "action";
            case ThrowArg.target: return "target";
            case ThrowArg.input: return "input";
            case ThrowArg.output: return "output";
        }

        // Reached only for values with no case, for example an integer cast to ThrowArg that
        // matches no listed member. The helper is given ThrowArg.value as the argument name and is
        // passed the unmatched value itself.
        throw Error.ArgumentOutOfRangeException_Enum(ThrowArg.value, value);
    }
}
