// Sym.cs, KeywordX.cs and TypeDefKindX.cs import this namespace; nothing in it is used.
namespace DK.Diagnostics { }
