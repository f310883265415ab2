/*
 * Parses one IL text file into a module that is shared with other readers, and resolves references
 * against that module and the assemblies it references. The constructor copies the merger's
 * module, resolvers, caches and pending sets, so every reader built from the same merger adds to
 * the same state. Only the data list is owned by one reader. Readers share state, so code that
 * changes shared module rows takes locks, and items that cannot be checked yet are queued in the
 * merger's pending collections along with a file name and position. Parse errors are thrown as
 * ILFormatException carrying the reader's file name and a position, and duplicates are also logged
 * with the location of the earlier declaration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using dnlib.DotNet;
using dnlib.DotNet.Emit;
using dnlib.DotNet.MD;
using dnlib.DotNet.Pdb;
using static ObmeLia.ILSupport.OpCodeX;

namespace ObmeLia.ILSupport
{
	internal partial struct ILReader
	{
		/// <summary>
		/// The token cursor for this file is the one field that is not readonly, because every read
		/// advances it; methods take it by ref so the advance lands on this field.
		/// </summary>
		internal ILTokenReader reader;
		internal readonly ModuleDefMD module;
		internal readonly AssemblyResolver asmResolver;
		internal readonly Resolver resolver;
		internal readonly CorLibTypes corLibTypes;
		internal readonly AssemblyRef corLibAsmRef;
		internal readonly DebugType debugType;
		internal readonly bool overwrite;
		internal readonly CorLibCache corLibCache;

		/// <summary>
		/// Type definitions that are queued as pending; the type resolver looks here when it is
		/// asked to include pending entries.
		/// </summary>
		internal readonly ConcurrentSet<PendingTypeDefKey> pendingTypeDefs;
		/// <summary>
		/// Method definitions that are queued as pending, keyed by the member reference; the method
		/// resolver looks here when findPending is set.
		/// </summary>
		internal readonly ConcurrentSet<PendingMethodDef> pendingMethodDefs;
		/// <summary>
		/// Maps an assembly name to the AssemblyRef picked for it, filled by GetAssemblyRef only
		/// for lookups that compare by name alone.
		/// </summary>
		internal readonly ConcurrentDictionary<string, AssemblyRef> asmRefCache;
		internal readonly ILMerger merger;
		/// <summary>
		/// Named data declarations read from this file, in order; an anonymous data block that
		/// follows is appended to the last entry.
		/// </summary>
		internal readonly List<RvaData> rvaDatas;

		/// <summary>
		/// Each field except the token reader and the per-file data list is taken from the merger,
		/// so the merger must be fully set up before any reader is built.
		/// </summary>
		public ILReader(ILMerger merger, string file)
		{
			rvaDatas = new List<RvaData>();
			reader = new ILTokenReader(file);
			this.merger = merger;
			module = merger.module;
			asmResolver = merger.asmResolver;
			resolver = merger.resolver;
			corLibTypes = merger.corLibTypes;
			debugType = merger.debugType;
			overwrite = merger.overwrite;
			corLibAsmRef = merger.corLibAsmRef;
			pendingTypeDefs = merger.pendingTypeDefs;
			pendingMethodDefs = merger.pendingMethodDefs;
			asmRefCache = merger.asmRefCache;
			corLibCache = merger.corLibCache;
		}

		/// <summary>
		/// Parses a line directive of the form startLine[:startColumn[:endLine[:endColumn]]]
		/// followed by a document name. Omitted parts get defaults: for "12 'a.il'" the result is
		/// 12:0 to 12:0xFFFF, "12:5" gives 12:5 to 12:0xFFFF, "12:5:14" gives 12:5 to 14:0xFFFF,
		/// and only the full form sets an explicit end column. Any negative number is reported as
		/// IntNeg.
		/// </summary>
		private SequencePoint ReadLine()
		{
			int startColumn = 0, endLine = 0, endColumn = 0;
			NextWord next = default;
			ParsingErrorCode code;
			string message;
			Position position;
			ref ILTokenReader reader = ref this.reader;
			int startLine;
			// TryReadInteger can succeed and still return a negative number, so the sign is
			// checked here and turned into the IntNeg error code.
			if ((code = reader.TryReadInteger(out startLine, out position)) != ParsingErrorCode.None || startLine < 0)
			{
				message = Number.GetErrorMessageInt(
					code == ParsingErrorCode.None ? ParsingErrorCode.IntNeg : code, "Start line of sequence point");
			}
			else
			{
				// CompareRead returns -2 when the expected character was matched, and each colon
				// makes the next number mandatory.
				if (reader.CompareRead(':', out position) == -2)
				{
					if ((code = reader.TryReadInteger(out startColumn, out position)) != ParsingErrorCode.None || startColumn < 0)
					{
						message = Number.GetErrorMessageInt(
							code == ParsingErrorCode.None ? ParsingErrorCode.IntNeg : code, "Start column of sequence point");
						goto LError;
					}
					if (reader.CompareRead(':', out position) == -2)
					{
						if ((code = reader.TryReadInteger(out endLine, out position)) != ParsingErrorCode.None || endLine < 0)
						{
							message = Number.GetErrorMessageInt(
								code == ParsingErrorCode.None ? ParsingErrorCode.IntNeg : code, "End line of sequence point");
							goto LError;
						}
						if (reader.CompareRead(':', out position) == -2)
						{
							if ((code = reader.TryReadInteger(out endColumn, out position)) == ParsingErrorCode.None && endColumn >= 0) goto LName;
							message = Number.GetErrorMessageInt(
								code == ParsingErrorCode.None ? ParsingErrorCode.IntNeg : code, "End column of sequence point");
							goto LError;
						}
					}
					else
					{
						// There is no end line, so the point stays on the start line.
						endLine = startLine;
					}
				}
				else
				{
					startColumn = 0;
					endLine = startLine;
				}
				// Reached whenever the end column was not given. 0xFFFF is the value used as the
				// end column in that case.
				endColumn = 0xFFFF;
			LName:;
				// The variable that held the error message now holds the document name. A name
				// counts if it is non-empty or was read as a span, and in that case the code jumps
				// past the throw.
				if ((message = ReadDottedName(ref next, ref position, out bool isSpan, NameOwnerCode.PdbDocumentName)) != null
					&& (message.Length != 0 || isSpan))
				{
					goto LDocument;
				}
				message = "File name expected in line directive.";
			}
		LError:;
			// Throw never returns, so the document code below runs only after the jump to
			// LDocument.
			Throw(message, position);
		LDocument:;
			var document = Extensions.CreatePdbDocument(message);
			return new SequencePoint(document)
			{
				StartLine = startLine, StartColumn = startColumn, EndLine = endLine, EndColumn = endColumn
			};
		}

		/// <summary>
		/// Parses a .data directive in three forms: an anonymous "{ item, ... }" list, an anonymous
		/// single typed item, or "name = item" and "name = { item, ... }". Named data is registered
		/// once in the merger under its name. An anonymous block is appended to the last named
		/// declaration in this file.
		/// </summary>
		private void ReadData()
		{
			string error;
			ref ILTokenReader reader = ref this.reader;

			RvaData rvaData;
			Position pos;

			// A leading '{' means anonymous list data. Control falls through the else branches to
			// LBraces.
			if (reader.CompareRead('{', out Position position) == -2)
			{
				pos = position;
				rvaData = new RvaData();
			}
			else if ((error = reader.ReadWord(out position)) == null)
			{
				error = "Empty .data directive.";
				goto LError;
			}
			else if (error.Length == 0)
			{
				error = "Unexpected token in data.";
				goto LError;
			}
			else
			{
				pos = position;
				byte type;
				// TryParseDataItemType returns zero for a word that is not a data item type, so
				// zero means the word is taken as the declaration's name.
				if ((type = (byte)TryParseDataItemType(error)) != 0)
				{
					rvaData = new RvaData();
				}
				else
				{
					if (reader.Read(out position) != '=')
					{
						error = "'=' expected followed by data declaration body. Data declaration body format: ddItem | '{' ddItem [ ',' ddItem ]* '}'";
						goto LError;
					}

					// The named declaration records this file and position so that a later
					// duplicate can point back to it.
					rvaData = new RvaData(error, reader.FileName, position);
					// After "name =" comes either a braced list or a single item, and that item
					// must begin with its type keyword.
					if (reader.CompareRead('{') == -2) goto LBraces;
					error = reader.ReadWord(out position);
					if (error != null && error.Length != 0
						&& (type = (byte)TryParseDataItemType(error)) != 0)
					{
					}
					else
					{
						error = "Data declaration body expected. Expected format: ddItem | '{' ddItem [ ',' ddItem ]* '}'";
						goto LError;
					}
				}
				// Single-item forms pass the parsed type. Items inside braces pass Const and give
				// their own types.
				ReadDataItem(rvaData, (ConstOrCAArgType)type);
				goto LSuccess;
			}
		// '{'
		LBraces:;
			// "{}" is accepted and leaves the data empty. Otherwise items are read while each one
			// is followed by a comma.
			if (reader.CompareRead('}', out position) != -2)
			{
				int currChar;
				do
				{
					ReadDataItem(rvaData, ConstOrCAArgType.Const);
				}
				while ((currChar = reader.CompareRead(',', out position)) == -2);
				// The list must end on '}'. For example "{a, b" at end of input gives -1 and
				// reports an unclosed list.
				if (currChar != '}')
				{
					error = "Unexpected token. Unclosed data declaration item list.";
					goto LError;
				}
				// Moves past the closing brace that ended the list.
				reader.MoveNextNoSkipWhite();
			}
		LSuccess:;

			var rvaDatas = this.rvaDatas;

			// index is the number of named blocks read so far, and it decides whether an anonymous
			// block has a predecessor to join.
			int index = rvaDatas.Count;
			RvaData old;
			// A named block is registered with GetOrAdd. Any instance that comes back other than
			// this one means another declaration already took the name, possibly in another file.
			// An anonymous block is written into the previous entry by WriteTo, which returns an
			// error message or null. With no previous entry the method returns without storing the
			// block.
			if ((error = rvaData.Name) is not null)
			{
				// Only the winner of GetOrAdd goes to LAdd, so each name appears once in the
				// merger's list.
				if ((old = merger.rvaDataDic.GetOrAdd(error, rvaData)) == rvaData) goto LAdd;
				error = $"Duplicate data declaration. Data: '{error}'";
			}
			else if (index == 0 || (error = rvaData.WriteTo(old = rvaDatas[index - 1])) == null)
			{
				return;
			}
			else
			{
				// A WriteTo failure is reported at the '{' or type word where the anonymous block
				// began.
				position = pos;
			}
			// Both failure paths first log the earlier declaration's location and then throw at
			// the location in this file.
			merger.logger.Error(error, old.FileName, in old.Position);
		LError:;
			throw this.Error(error, position);
		LAdd:;
			// Named data goes into both the merger's shared list and this file's list, and the
			// anonymous blocks that follow are appended to it.
			ConcurrentListBuilderX.Add(merger.rvaDatas, rvaData);
			rvaDatas.Add(rvaData);
		}

		/// <summary>
		/// Reads a pair of labels.
		/// </summary>
		/// <param name="result">
		/// A label range.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if succeeded. Otherwise <see langword="false"/> if no token available to read.
		/// </returns>
		/// <exception cref="ILFormatException">The label range is malformed.</exception>
		private static bool ReadLabelRange(ref ILTokenReader reader, bool isTry, out IndexOrLabelBlock result)
		{
			string message, message2;
			if ((message = reader.ReadWord(out Position position)) == null)
			{
				message = isTry
					? "Scope block or label range expected in .try directive. Expected format: \".try {ScopeBlock}\" | \".try {Label} to {Label}\""
					: "Scope block or label range for handler clause expected. Expected format: \"{ScopeBlock}\" | \"handler {Label} to {Label}\"";
			}
			else
			{
				// An empty word is a non-word token such as '{'. The caller then reads a scope
				// block, so nothing is consumed as a label.
				if (message.Length == 0)
				{
					result = default;
					return false;
				}
				// "to" as two UTF-16 chars
				if ((message2 = reader.ReadWord(out position)) == null || message2.Length == 0 || ((PinnedString)message2)._2Chars != 0x006F0074u)
				{
					message = isTry
						? "'to' expected followed by end label in .try directive. Expected format: .try {Label} to {Label}"
						: "'to' expected followed by end label for handler clause. Expected format: handler {Label} to {Label}";
				}
				else if ((message2 = reader.ReadWord(out position)) != null && message2.Length != 0)
				{
					// Both labels are stored by name only, and the word between them must be "to".
					result = new IndexOrLabelBlock(new Label(message, -1), new Label(message2, -1));
					return true;
				}
				else
				{
					message = isTry
						? "End label expected in .try directive. Expected format: .try {Label} to {Label}"
						: "End label expected for handler clause. Expected format: handler {Label} to {Label}";
				}
			}
			throw new ILFormatException(message, position, reader.FileName);
		}

		/// <summary>
		/// Returns <see langword="null"/> only if <paramref name="throwOnError"/> is <see langword="false"/> and the assembly is not found.
		/// </summary>
		/// <exception cref="ILFormatException"><paramref name="throwOnError"/> is <see langword="true"/> and the assembly not found.</exception>
		internal AssemblyDef Resolve(IAssembly asm, bool throwOnError = true)
		{
			AssemblyDef amd;
			var asmResolver = this.asmResolver;
			var module = this.module;
			// A successful lookup is added to the resolver cache and to the module's row ids
			// before it is returned.
			if ((amd = asmResolver.Resolve(asm, module)) != null)
			{
				asmResolver.AddToCache(amd);
				return module.UpdateRowId(amd);
			}
			// With throwOnError set, the error is raised at the reader's current position, because
			// assembly references have no position of their own.
			return throwOnError
				? throw new ILFormatException($"Assembly not found. Name: '{asm.FullName}'",
					reader.Position, reader.FileName)
				: null;
		}

		/// <summary>
		/// Returns <see langword="null"/> only if <paramref name="throwOnError"/> is <see langword="false"/> and the type is not found.
		/// </summary>
		/// <exception cref="ILFormatException"><paramref name="throwOnError"/> is <see langword="true"/> and the type not found.</exception>
		internal TypeDef Resolve(ITypeDefOrRef type, bool throwOnError = true)
			=> Resolve(type, out _, throwOnError);

		/// <summary>
		/// Unwraps the type until it is a TypeDef or a TypeRef. A TypeSpec is replaced by its scope
		/// type. A TypeRef that names a core library primitive is swapped for the corlib's own
		/// entry, and if that entry is a definition it is returned directly. Whatever is left is
		/// cast to TypeRef and handed to the TypeRef overload, so any other kind of input throws an
		/// invalid cast.
		/// </summary>
		internal TypeDef Resolve(ITypeDefOrRef type, out bool pending, bool throwOnError = true, bool findPending = false)
		{
		LStartWithTypeDefOrRef:;

			if (type is TypeDef typeDef)
			{
				pending = false;
				return typeDef;
			}

			// For a TypeSpec whose scope type is a reference, type now holds that reference and
			// the corlib check below runs on it.
			if (type is TypeSpec && (type = ((TypeSpec)type).ScopeType) is TypeDef)
			{
				goto LStartWithTypeDefOrRef;
			}
			if (corLibTypes.GetCorLibTypeSig((TypeRef)type) is TypeDefOrRefSig trSig
				&& (type = trSig.TypeDefOrRef) is TypeDef)
			{
				goto LStartWithTypeDefOrRef;
			}

			// pending is set only by this call. The TypeDef paths above report false.
			return Resolve((TypeRef)type, out pending, throwOnError, findPending);
		}

		/// <summary>
		/// Finds the definition for a type reference. For a nested reference, lookup starts from
		/// the scope of the outermost enclosing reference. Otherwise a reference with a namespace
		/// is first tried through the library resolver. The scope then decides where to search:
		/// this module, an assembly, or a module of a referenced assembly. Exported-type forwarding
		/// is followed at each step, and the pending types are checked last when findPending is
		/// set.
		/// </summary>
		internal TypeDef Resolve(TypeRef type, out bool pending, bool throwOnError = true, bool findPending = false)
		{
			GenericParamContext gpc = default;
			pending = false;
			ModuleDef module = this.module;
			TypeDef typeDef;
			ModuleDef typeModule;
			var scope = type.ResolutionScope;
			// Walks outward through enclosing references until the scope is no longer a type. The
			// search below then uses that scope, while the lookup is still by the nested type's
			// full name.
			if (scope is TypeRef enclosingType)
			{
				while ((scope = enclosingType.ResolutionScope) is TypeRef currEnclose)
				{
					enclosingType = currEnclose;
				}
			}
			else if (!UTF8String.IsNullOrEmpty(type.Namespace)
				&& (typeDef = resolver.Resolve(type, module)) != null)
			{
				return typeDef;
			}

			// A reference with no scope is looked up in this module.
			if (scope is null)
			{
				typeModule = module;
				goto LModule;
			}
			// Builds the comparison flags from the fields that the reference sets, so unset
			// culture, content type or key data does not prevent a match with this module's own
			// assembly.
			if (scope is AssemblyRef asmRef)
			{
				var flags = asmRef.Version != null
					? AssemblyNameComparerFlags.Name
					: AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.Version;
				if (!UTF8String.IsNullOrEmpty(asmRef.Culture))
					flags |= AssemblyNameComparerFlags.Culture;
				if (asmRef.ContentType != AssemblyAttributes.None)
					flags |= AssemblyNameComparerFlags.ContentType;
				if (!PublicKeyBase.IsNullOrEmpty2(asmRef.PublicKeyOrToken))
					flags |= AssemblyNameComparerFlags.PublicKeyToken;

				// A reference to this module's own assembly is searched directly. Any other
				// reference is resolved, which throws when throwOnError is set and the assembly is
				// missing.
				var defAssembly = module.Assembly;
				if (!AssemblyNameComparer.Equals(defAssembly, asmRef, flags, false))
				{
					defAssembly = Resolve(asmRef, throwOnError);
				}
				if (defAssembly is null)
				{
					typeDef = null;
				}
				else if ((typeDef = defAssembly.Find(type.FullName, false)) is null)
				{
					typeDef = _ResolveExportedType(defAssembly.Modules, type, module);
				}
				goto LFound;
			}
			// A module reference that is not this module is searched for among the assemblies
			// named by this module's AssemblyRef table.
			if (scope is ModuleRef moduleRef)
			{
				if (ModuleEqualityComparer.EqualsIgnoreAssembly(moduleRef, module))
				{
					typeModule = module;
					goto LModule;
				}
				// 0x23 is the AssemblyRef table in ECMA-335 metadata tokens. The loop tries rows
				// from 1 upward, stops at the first row that does not resolve, and also stops when
				// the row id would pass 24 bits.
				uint currMetadata = 0x23000001;
				do
				{
					AssemblyRef currAsmRef;
					if ((currAsmRef = module.ResolveToken(currMetadata, gpc) as AssemblyRef) is null) break;
					AssemblyDef amd;
					if ((amd = Resolve(currAsmRef, false)) != null
						&& (typeModule = amd.FindModule(moduleRef.Name)) != null)
					{
						goto LModule;
					}
				}
				while (++currMetadata != 0x24000000);
				if (throwOnError) goto LThrow;
				return null;
			}

			// Any other scope kind is cast to ModuleDef, which throws an invalid cast if the scope
			// is something else.
			typeModule = (ModuleDef)scope;
		LModule:;

			// A type that is not defined in the target module is followed through that module's
			// exported types.
			if ((typeDef = typeModule.Find(type.FullName, false)) is null)
			{
				typeDef = _ResolveExportedType(new[] { typeModule }, type, module);
			}
		LFound:;

			// Pending types are checked only when nothing real was found, and pending then tells
			// the caller that the result is a queued definition.
			if (typeDef is null && findPending)
			{
				if (pending = pendingTypeDefs.TryGetValue(new PendingTypeDefKey(type), out var pendingKey))
				{
					typeDef = ((PendingTypeDef)pendingKey).Value;
				}
			}
			if (typeDef != null || !throwOnError)
			{
				return typeDef;
			}
		LThrow:;
			throw new ILFormatException($"Type not found. Name: '{type.FullName}'",
				reader.Position, reader.FileName);
		}

		/// <summary>
		/// Follows type forwarding: it finds an exported type that matches the reference, resolves
		/// the assembly that defines it, and looks the type up there. It repeats with that
		/// assembly's modules if the type was forwarded again. The modules list must not be empty,
		/// because its first entry supplies the assembly resolver.
		/// </summary>
		private static TypeDef _ResolveExportedType(IList<ModuleDef> modules, TypeRef type, ModuleDef source)
		{
			// Caps the forwarding chain at 30 hops, so that circular forwarders end with null
			// instead of looping.
			const int maxCount = 30;
			source ??= type.Module;
			for (uint count = maxCount; type != null;)
			{
				var et = _FindExportedType(modules, type);
				if (et == null) break;
				// When the caller passed no source module, the reference's own module is used as
				// the context for assembly resolution.
				var defAssembly = modules[0].Context.AssemblyResolver.Resolve(et.DefinitionAssembly, source);
				if (defAssembly == null) break;
				var td = defAssembly.Find(type);
				if (td != null) return td;
				modules = defAssembly.Modules;
				if (--count == 0) break;
			}
			return null;
		}

		/// <summary>
		/// Returns the first exported type in the given modules that matches the reference, or null
		/// when the reference is null or nothing matches.
		/// </summary>
		private static ExportedType _FindExportedType(IList<ModuleDef> modules, TypeRef type)
		{
			if (type != null)
			{
				// The scope is left out of the comparison, because the reference's scope names the
				// assembly that forwards the type while the exported type records where it is
				// forwarded to.
				var comparer = new SigComparer(SigComparerOptions.DontCompareTypeScope
					| SigComparerOptions.TypeRefCanReferenceGlobalType
					| SigComparerOptions.MscorlibIsNotSpecial
					| SigComparerOptions.ReferenceCompareForMemberDefsInSameModule);
				for (int ones = 0, da = modules.Count; ones != da; ++ones)
				{
					var currs = modules[ones].ExportedTypes;
					for (int zero = 0, db = currs.Count; zero != db; ++zero)
					{
						var curr = currs[zero];
						if (comparer.Equals(curr, type)) return curr;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Resolves an exported type by following its forwarding chain for up to 50 hops. Each hop
		/// uses this reader's assembly resolver, so a missing assembly throws when throwOnError is
		/// set and returns null otherwise.
		/// </summary>
		internal TypeDef Resolve(ExportedType et, bool throwOnError = true)
		{
			const int maxCount = 50;
			for (uint count = maxCount; et != null;)
			{
				var defAssembly = Resolve(et.DefinitionAssembly, throwOnError);
				if (defAssembly == null) break;
				TypeDef td;
				if ((td = defAssembly.Find(et.FullName, false)) != null) return td;
				// The type is not in this assembly, so the next hop is its own exported entry for
				// the same type, which may be null.
				et = _FindExportedType(defAssembly.Modules, et);
				if (--count == 0) break;
			}
			return null;
		}

		/// <summary>
		/// Gives the first exported type in the given modules that matches et, compared without
		/// scope.
		/// </summary>
		private static ExportedType _FindExportedType(IList<ModuleDef> modules, ExportedType et)
		{
			if (et != null)
			{
				var comparer = new SigComparer(SigComparerOptions.DontCompareTypeScope
					| SigComparerOptions.TypeRefCanReferenceGlobalType);
				for (int ones = 0, da = modules.Count; ones != da; ++ones)
				{
					var currs = modules[ones].ExportedTypes;
					for (int zero = 0, db = currs.Count; zero != db; ++zero)
					{
						var curr = currs[zero];
						if (comparer.Equals(curr, et)) return curr;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the definition for a field. A FieldDef is returned as is. Any other field is
		/// cast to MemberRef and tried first with the library resolver, then by a signature search
		/// on its declaring type.
		/// </summary>
		internal FieldDef Resolve(IField field, bool throwOnError = true)
		{
			FieldDef fd;
			if ((fd = field as FieldDef) is null
				&& (fd = resolver.Resolve((MemberRef)field) as FieldDef) is null)
			{
				var memberRef = (MemberRef)field;
				// A member reference whose parent is not a type, such as a module or method
				// parent, cannot be searched. It throws or returns null.
				if (!(memberRef.Class is ITypeDefOrRef declType))
				{
					if (throwOnError) goto LThrow;
				}
				else
				{
					TypeDef td;
					// The declaring type is resolved here with throwOnError, so a missing type
					// throws "Type not found" before the field search runs.
					if ((td = Resolve(declType, throwOnError)) != null
						&& (fd = td.FindField(memberRef.Name, memberRef.FieldSig,
							SigComparerOptions.CompareMethodFieldDeclaringType
							| SigComparerOptions.CompareAssemblyPublicKeyToken
							| SigComparerOptions.CompareAssemblyVersion
							| SigComparerOptions.CompareAssemblyLocale
							| SigComparerOptions.TypeRefCanReferenceGlobalType
							| SigComparerOptions.PrivateScopeMethodIsComparable
							| SigComparerOptions.MscorlibIsNotSpecial
							| SigComparerOptions.ReferenceCompareForMemberDefsInSameModule, module)) is null
						&& throwOnError)
					{
						goto LThrow;
					}
				}
			}
			return fd;
		LThrow:;
			throw new ILFormatException($"Field not found. Name: '{field.FullName}'", reader.Position, reader.FileName);
		}

		/// <summary>
		/// Resolves a <see cref="MethodDef"/>.
		/// </summary>
		/// <param name="method">A method def, ref, or spec</param>
		/// <exception cref="ILFormatException">The method not found.</exception>
		internal MethodDef Resolve(IMethod method, bool throwOnError = true)
			=> Resolve(method, out _, out _, throwOnError);

		/// <summary>
		/// Resolves a method definition. A MethodSpec is unwrapped to its generic method, a
		/// MethodDef is returned as is, and anything else is treated as a MemberRef. The library
		/// resolver is tried first, then a signature search on the declaring type, which may be a
		/// pending type. Pending methods are checked last, and both flags tell the caller which
		/// pending sets supplied the result.
		/// </summary>
		internal MethodDef Resolve(IMethod method, out bool pending, out bool pendingType, bool throwOnError = true, bool findPending = false)
		{
			PendingMethodDef pendingKey = default;
			pending = false;
			pendingType = false;
			IMethod current = method;
			// Unwraps an instantiation such as M<int> to M, so the lookup ignores generic
			// arguments. The error message still shows the original full name.
			if (current is MethodSpec)
			{
				current = ((MethodSpec)current).Method;
			}
			if (current is MethodDef)
			{
				return (MethodDef)current;
			}

			MethodDef md;
			if ((md = resolver.Resolve((MemberRef)current) as MethodDef) is null)
			{
				TypeDef td;
				if (!(((MemberRef)current).Class is ITypeDefOrRef declType)
					|| (td = Resolve(declType, out pendingType, throwOnError, findPending)) is null)
				{
					if (throwOnError) goto LThrow;
					return null;
				}
				// RawSignatureCompare is set here but not in the field search, so parameter
				// signatures must match exactly.
				md = td.FindMethod(((MemberRef)current).Name, ((MemberRef)current).MethodSig,
					SigComparerOptions.CompareMethodFieldDeclaringType
					| SigComparerOptions.CompareAssemblyPublicKeyToken
					| SigComparerOptions.CompareAssemblyVersion
					| SigComparerOptions.CompareAssemblyLocale
					| SigComparerOptions.TypeRefCanReferenceGlobalType
					| SigComparerOptions.RawSignatureCompare
					| SigComparerOptions.MscorlibIsNotSpecial
					| SigComparerOptions.ReferenceCompareForMemberDefsInSameModule, module);
				if (md is null && findPending)
				{
					// The pending key is the reference that was looked up. The same struct
					// receives the stored entry, whose Value is the queued method.
					pendingKey.Key = current;
					if (pending = pendingMethodDefs.TryGetValue(pendingKey, out pendingKey))
					{
						md = pendingKey.Value;
					}
				}

				if (md is null && throwOnError)
				{
					goto LThrow;
				}
			}
			return md;
		LThrow:;
			throw new ILFormatException($"Method not found. Name: '{method.FullName}'",
				reader.Position, reader.FileName);
		}

		/// <summary>
		/// Adds a security declaration to a list without duplicating actions. If no entry has the
		/// same action, the declaration is appended. Otherwise its attributes are merged into every
		/// entry with that action. A null list is ignored, and an empty one simply takes the
		/// declaration.
		/// </summary>
		private static void AddDeclSec(DeclSecurity ds, ModuleDef dsModule, IList<DeclSecurity> dst, ref ILReader reader)
		{
			if (dst == null) return;
			int i;
			if ((i = dst.Count) == 0)
			{
				dst.Add(ds);
				return;
			}

			var lookupAction = ds.Action;
			var lookupAttrs = ds.SecurityAttributes;
			// An empty attribute list is treated as null, so "no attributes" and "empty
			// attributes" compare as equal.
			if (lookupAttrs is not null && lookupAttrs.Count == 0) lookupAttrs = null;
			int j = 0;
			bool found = false;
			do
			{
				DeclSecurity currSecAction = dst[j];
				if (currSecAction != null && currSecAction.Action == lookupAction)
				{
					found = true;
					var thisAttrs = currSecAction.SecurityAttributes;
					// If both the existing and the new declaration have no attributes, it is a
					// plain duplicate and nothing is added.
					if (thisAttrs is null || thisAttrs.Count == 0)
					{
						if (lookupAttrs is null) return;
					}
					else if (lookupAttrs is not null)
					{
						// Attributes of a matching action are merged into each existing
						// declaration with that action. The new declaration is added only when
						// no entry has its action.
						MergeSecurityAttributes(lookupAttrs, dsModule, thisAttrs, ref reader);
					}
				}
			}
			while (i != (j = j + 1));
			if (!found) dst.Add(ds);
		}

		/// <summary>
		/// Gets or creates a method definition for a method or its reference, ignoring whether the
		/// declaring type was created.
		/// </summary>
		private MethodDef GetOrCreateMethod(IMethod method, out bool createdNew, Position methodPos)
			=> GetOrCreateMethod(method, out createdNew, methodPos, out _, out _);

		private MethodDef GetOrCreateMethod(IMethod method, out bool createdNew, Position methodPos, out bool createdNewDeclType, out PendingTypeDef pendingTypeResult)
		{
			// Anything that is neither a MethodDef nor a MemberRef must be a MethodSpec, and it is
			// unwrapped to the method it instantiates.
			if (method is not (MethodDef or MemberRef)) method = ((MethodSpec)method).Method;
			if (method is MethodDef md)
			{
				createdNew = false;
				createdNewDeclType = false;
				pendingTypeResult = null;
				return md;
			}
			return GetOrCreateMethod((MemberRef)method, out createdNew, methodPos, out createdNewDeclType, out pendingTypeResult);
		}

		private MethodDef GetOrCreateMethod(MemberRef method, out bool createdNew, Position methodPos)
			=> GetOrCreateMethod(method, out createdNew, methodPos, out _, out _);

		/// <summary>
		/// Turns a method reference into a definition. For a declaring type in another scope, the
		/// existing definition is required. For a type in this module or assembly, the type is
		/// looked up or created first. The method is then looked up or created by name and
		/// signature.
		/// </summary>
		private MethodDef GetOrCreateMethod(MemberRef method, out bool createdNew, Position methodPos, out bool createdNewDeclType, out PendingTypeDef pendingTypeResult)
		{
			var declType = method.DeclaringType;
			// A declaring type outside this module goes through Resolve, which throws if it cannot
			// be found.
			if (!IsMine(declType.Scope)) declType = Resolve(declType);
			else if (!(declType is TypeDef)
				&& (declType is TypeRef || !((declType = ((TypeSpec)declType).ScopeType) is TypeDef)))
			{
				// In this module, a TypeRef, or a TypeSpec whose scope type is not a definition,
				// is created as a pending type if needed. The out values then describe that step.
				declType = GetOrCreateType(declType, methodPos, out createdNewDeclType, out pendingTypeResult);
				goto LDeclType;
			}
			createdNewDeclType = false;
			pendingTypeResult = null;
		LDeclType:;
			var methodSig = method.MethodSig;
			// Passes default attributes and false, and reuses the signature's parameter list for
			// the method that is found or created.
			return GetOrCreateMethod((TypeDef)declType, UTF8String.ToSystemStringOrEmpty(method.Name), methodSig,
				default(MethodAttributes), (List<TypeSig>)methodSig.Params, false, out createdNew, methodPos);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private AssemblyRef ReadExternAssembly() => ReadAssembly(out _);

		/// <summary>
		/// Decides whether a type with the given base type is a value type. The base counts if it
		/// is the cached ValueType or Enum reference, or a core library type named System.ValueType
		/// or System.Enum. Any other core library base is resolved, pending types included, and
		/// checked recursively. A base from outside the core library is not a value type.
		/// </summary>
		private static bool IsValueType(ITypeDefOrRef baseType, TypeDef type, ref ILReader reader)
		{
			if (baseType != null)
			{
				var v = reader.corLibCache;
				// Reference comparison against the cached references is tried first, because it
				// needs no name or assembly lookup.
				if (v.ValueTypeRef == baseType || v.EnumRef == baseType) goto LValueType;
				if (baseType.DefinitionAssembly.IsCorLib2())
				{
					UTF8String currName;
					UTF8String currNs;
					if (baseType is TypeRef)
					{
						currName = ((TypeRef)baseType).Name;
						currNs = ((TypeRef)baseType).Namespace;
					}
					else if (baseType is TypeDef)
					{
						currName = ((TypeDef)baseType).Name;
						currNs = ((TypeDef)baseType).Namespace;
					}
					else goto LBaseTypeSig;
					if (UTF8StringCache.EqualsSystem(currNs) && UTF8StringCache.EqualsEnumOrValueType(currName))
					{
						goto LValueType;
					}
					// Resolution here does not throw, so a core library base that cannot be found
					// simply yields false.
					var resolved = reader.Resolve(baseType, out _, false, true);
					if (resolved != null && IsValueType(resolved.BaseType, resolved, ref reader))
					{
						goto LValueType;
					}
				}
			}
		LBaseTypeSig:;
			return false;
		// System.ValueType and System.Enum in the core library derive from the value-type chain
		// but are themselves reference types, so they are excluded here.
		LValueType:;
			return !type.DefinitionAssembly.IsCorLib2() || !UTF8StringCache.EqualsSystem(type.Namespace)
				|| !UTF8StringCache.EqualsEnumOrValueType(type.Name);
		}

		/// <summary>
		/// Adds an exported type to the module, or merges it into an existing entry with the same
		/// name and namespace. The existing entry gains the new attribute bits and takes the new
		/// implementation.
		/// </summary>
		private void ImportExportedType(ExportedTypeUser et)
		{
			ExportedType currEt;
			// The module lock makes the search and the add one step, so readers working at the
			// same time cannot both add the same name.
			lock (module)
			{
				var typeName = et.TypeName;
				var typeNamespace = et.TypeNamespace;
				foreach (var curr in module.ExportedTypes)
				{
					if ((currEt = curr) != null
						&& NameEqualityComparer.Equals(currEt.TypeName, typeName)
						&& NameEqualityComparer.Equals(currEt.TypeNamespace, typeNamespace))
					{
						goto LMerge;
					}
				}
				module.ExportedTypes.Add(module.UpdateRowId(et));
			}
			return;

		LMerge:;
			// The merge takes a lock on the existing entry, so the attribute update and the
			// implementation update happen together.
			lock (currEt)
			{
				currEt.Attributes |= et.Attributes;
				currEt.Implementation = et.Implementation;
			}
		}

		/// <summary>
		/// Reads a constant and requires that nothing is left over in the lookahead word.
		/// </summary>
		private Constant ReadConstant(ITypeOrMethodDef gpp, out ConstOrCAArgType type, out bool isPending, ReadConstantFlags flags = default)
		{
			NextWord next = default;
			Constant result = ReadConstant(gpp, ref next, out type, out isPending, flags);
			if (next.HasValue) Throw("Unexpected token after constant.", next.Position);
			return result;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Constant ReadConstant(ITypeOrMethodDef gpp, ref NextWord next,
			ReadConstantFlags flags = default)
			=> ReadConstant(gpp, ref next, out _, out _, flags);

		/// <summary>
		/// Reads the type for a user-defined sub type. A quoted string is parsed as a reflection
		/// type name, and anything else is read as an IL type signature that may also be a plain
		/// type reference or a function pointer.
		/// </summary>
		private ITypeDefOrRef ReadUserDefinedSubType()
		{
			NextWord next = default;
			TypeSig sig;
			// A leading quote selects reflection-name syntax. A string that does not parse throws
			// at the position of the quote.
			if (reader.Peek() == '"')
			{
				sig = TypeNameParser.ParseAsTypeSigReflection(module, reader.ReadStringSpan(out Position quotePos), new AssemblyRefFinder(module), default);
				if (sig is null) Throw("Type signature expected for user-defined sub type. Reflection name permitted.", quotePos);
			}
			else
			{
				sig = ReadTypeSig(null, ref next, ReadTypeSigFlags.AllowTypeDefOrRef | ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
				if (sig is ITypeDefOrRef typeDefOrRef) return typeDefOrRef;
			}
			return sig.ToTypeDefOrRef();
		}

		/// <summary>
		/// Reads a type signature, allowing a class or value type keyword followed directly by a
		/// quoted reflection name. For any other word, the word goes back into next so that
		/// ReadTypeSig sees it first.
		/// </summary>
		private TypeSig ReadTypeSigOrReflection(ITypeOrMethodDef gpp, ref NextWord next)
		{
			string s;
			if ((s = next.Read(ref reader, out Position position, out bool isSpan)) != null &&
				(s.Length != 0 || isSpan))
			{
				// A reflection name is used only when the keyword is followed by a quote with no
				// space in between.
				if (SEQ.GetClassOrValueTypeCode(s) != 0 && reader.Peek() == '\'')
				{
					GenericParamContext gpc = default;
					if (gpp is not null)
					{
						// The generic context comes from gpp. A TypeDef gives type parameters
						// only, and any other non-null gpp is cast to MethodDef to supply its
						// declaring type and its own parameters.
						gpc = gpp is not TypeDef
							? new GenericParamContext(((MethodDef)gpp).DeclaringType, (MethodDef)gpp)
							: new GenericParamContext((TypeDef)gpp, null);
					}
					var sig = TypeNameParser.ParseAsTypeSigReflection(module, reader.ReadStringSpan(true), new AssemblyRefFinder(module), gpc);
					if (sig != null) return sig;
					Throw("Type signature expected. Reflection name permitted.", position);
				}
				next = new NextWord(s, isSpan, position);
			}
			return ReadTypeSig(gpp, ref next, default(ReadTypeSigFlags), TypeDefKind.None);
		}

		/// <summary>
		/// Reads a type reference, allowing a class or value type keyword with a quoted reflection
		/// name, and gives back the keyword's code. A reflection name must give a plain type
		/// reference. References into this module become definitions, and definitions from other
		/// modules become references in this module. Without the keyword-and-quote form, the normal
		/// reference reader runs with class and value type signatures disallowed.
		/// </summary>
		private ITypeDefOrRef ReadTypeRefOrReflection(out byte code, ref NextWord next, ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
		{
			GenericParamContext gpc = default;
			string s;
			if ((s = next.Read(ref reader, out Position position, out bool isSpan)) != null &&
				(s.Length != 0 || isSpan))
			{
				if ((code = SEQ.GetClassOrValueTypeCode(s)) != 0)
				{
					// When kind is set, the keyword must agree with it. With PEFileKnows set, code
					// 1 is rejected. With it clear, only code 1 is accepted.
					if (kind != TypeDefKind.None && (kind & TypeDefKind.PEFileKnows) == 0 != (code == 1))
					{
						Throw(code == 1
							? "Value type signature expected. Reflection name permitted."
							: "Class type signature expected. Reflection name permitted.", position);
					}
					if (reader.Peek() == '\'')
					{
						var sig = TypeNameParser.ParseAsTypeSigReflection(module, reader.ReadStringSpan(true), new AssemblyRefFinder(module), gpc);
						ITypeDefOrRef typeRef = null;
						// A result that is not a TypeDefOrRefSig, or that wraps a TypeSpec, is not
						// a plain type and is rejected.
						if (sig is not TypeDefOrRefSig || (typeRef = ((TypeDefOrRefSig)sig).TypeDefOrRef) is TypeSpec)
						{
							Throw("Type reference expected. Reflection name permitted.", position);
						}
						if (typeRef is TypeRef)
						{
							typeRef = ResolveIfMine((TypeRef)typeRef, position);
						}
						else if (!ModuleEqualityComparer.Equals(((TypeDef)typeRef).Module, module, false))
						{
							// A definition from another module is turned into a reference owned by
							// this module, so the result can be used in this module's metadata.
							typeRef = typeRef.ToTypeRef(module);
						}
						// ToTypeSig is called only for its checks against kind. Its result is
						// discarded.
						if (kind != TypeDefKind.None)
						{
							ToTypeSig(typeRef, code, position, true, false, kind);
						}
						return typeRef;
					}
				}
				next = new NextWord(s, isSpan, position);
			}
			else
			{
				code = 0;
			}
			// The word was put back into next above, so ReadTypeRef starts from it.
			return ReadTypeRef(ref next, flags & ~ReadTypeRefFlags.AllowClassOrValueTypeSig, kind);
		}

		/// <summary>
		/// Reads a marshal type and requires that nothing is left in the lookahead word.
		/// </summary>
		private MarshalType ReadMarshalType()
		{
			NextWord next = default;
			MarshalType result = ReadMarshalType(ref next);
			if (next.HasValue) Throw("Unexpected token.", next.Position);
			return result;
		}

		/// <summary>
		/// Sets a field's default value. A non-null constant also sets HasDefault. A constant whose
		/// value is null gets its element type from the declared type, with modifiers and pinned
		/// wrappers skipped, or End when there is no type.
		/// </summary>
		private static void SetConstant(FieldDef field, Constant constant, TypeSig constantType)
		{
			if (constant != null)
			{
				field.Attributes |= FieldAttributes.HasDefault;
				if (constant.Value is null)
				{
					var sig = constantType;
					while (sig is ModifierOrPinnedSig) sig = sig.Next;
					// For example, a null constant on a field declared as modopt(...) string gets
					// the element type String.
					constant.Type = sig != null ? sig.ElementType : ElementType.End;
				}
			}
			field.Constant = constant;
		}

		private static void SetConstant(PropertyDef property, Constant constant, TypeSig constantType)
		{
			if (constant != null)
			{
				property.Attributes |= PropertyAttributes.HasDefault;
				if (constant.Value is null)
				{
					var sig = constantType;
					while (sig is ModifierOrPinnedSig) sig = sig.Next;
					constant.Type = sig != null ? sig.ElementType : ElementType.End;
				}
			}
			property.Constant = constant;
		}

		/// <summary>
		/// Same rules as the field overload, done under a lock on the parameter so that the flag
		/// and the constant are set together.
		/// </summary>
		private static void SetConstant(ParamDef param, Constant constant, TypeSig constantType)
		{
			lock (param)
			{
				if (constant != null)
				{
					param.Attributes |= ParamAttributes.HasDefault;
					if (constant.Value is null)
					{
						var sig = constantType;
						while (sig is ModifierOrPinnedSig) sig = sig.Next;
						constant.Type = sig != null ? sig.ElementType : ElementType.End;
					}
				}
				param.Constant = constant;
			}
		}

		/// <summary>
		/// Parses a locals directive of the form [init] ( [index] type name, ... ) into a list
		/// sorted by index. For example, "init ([1] string b, [0] int32 a)" sets init and returns
		/// {0: a, 1: b}. With no '(' the result is empty, and end of input before the list also
		/// yields an empty list.
		/// </summary>
		private SortedList<uint, Local> ReadLocals(MethodDef method, ref NextWord next, out bool init)
		{
			init = false;
			ref ILTokenReader reader = ref this.reader;
			string currentWord;
			int colChar;
			Position position;
			SortedList<uint, Local> locals = new();
			bool currentWordIsSpan;
			// When the caller left no lookahead word, an immediate '(' skips the init check, and
			// end of input means no locals.
			if (!next.HasValue)
			{
				if ((colChar = reader.CompareRead('(')) == -2) goto LReadLocal;
				if (colChar == -1) goto LSuccess;
				currentWord = reader.ReadWordNoSkipWhite(out position, out currentWordIsSpan);
			}
			else currentWord = next.Read(out position, out currentWordIsSpan);
			// The word is compared with "init" by length and by its four UTF-16 code units. An
			// empty word that is not a span is taken to mean init is absent. Any other word is an
			// error.
			if (currentWord == null) goto LSuccess;
			// "init" as four UTF-16 chars
			if ((colChar = currentWord.Length) != 4 || currentWordIsSpan || ((PinnedString)currentWord)._4Chars != 0x0074_0069_006E_0069ul)
			{
				if ((colChar | (currentWordIsSpan ? 1 : 0)) != 0)
				{
					currentWord = "Local initialization span expected. Unexpected token.";
					goto LError;
				}
			}
			else init = true;
			// Even after "init", a missing '(' ends the directive with no locals.
			if (reader.CompareRead('(') != -2) goto LSuccess;
		LReadLocal:;
			// An immediate ')' gives an empty list.
			if ((colChar = reader.Read(out position)) != ')')
			{
				while (true)
				{
					if (colChar != '[')
					{
						currentWord = "Local indexer expected.";
						goto LError;
					}
					int index;
					ParsingErrorCode code;
					if ((code = reader.TryReadInteger(out index, out position)) != ParsingErrorCode.None)
					{
						currentWord = Number.GetErrorMessageInt(code, "Local index");
						goto LError;
					}
					if (reader.Read(out position) != ']')
					{
						currentWord = "']' expected. Unclosed local indexer span.";
						goto LError;
					}
					TypeSig sig = ReadTypeSig(method, ref next, ReadTypeSigFlags.AllowPinned | ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
					var name = ReadDottedName(ref next, ref position, out _, NameOwnerCode.Local);
					if (name is null)
					{
						currentWord = "Name expected for local variable.";
						goto LError;
					}
					// Indexes must be unique, but gaps are allowed, and the sorted list keeps them
					// in index order.
					if (locals.ContainsKey((uint)index))
					{
						currentWord = "Duplicate local index.";
						goto LError;
					}
					locals.Add((uint)index, new Local(sig, name, index));
					// Entries continue while a comma follows. The character after the comma must
					// open the next indexer.
					if ((colChar = reader.Read(out position)) != ',') break;
					colChar = reader.Read(out position);
				}
				// The list must end on ')'. Reaching end of input reports an unclosed list, and
				// any other character reports an unexpected token.
				if (colChar != ')') goto LConclude;
			}
		LSuccess:;
			return locals;
		LConclude:;
			currentWord = colChar == -1
				? "')' expected. Unclosed local list span."
				: "Unexpected token in locals directive.";
		LError:;
			throw this.Error(currentWord, position);
		}

		/// <summary>
		/// Searches the module's AssemblyRef rows for one that matches comparand on the fields
		/// chosen by flags. Names are compared ordinal ignore-case. When the version is not
		/// compared, the highest version among the matches wins. Returns null if the module or
		/// comparand is null, if flags is zero, or if no row matches.
		/// </summary>
		private static AssemblyRef GetAssemblyRef(ModuleDefMD module, AssemblyRef comparand, AssemblyNameComparerFlags flags, ConcurrentDictionary<string, AssemblyRef> asmRefCache)
		{
			AssemblyRef result = null;
			if (module is not null && comparand is not null && flags != 0)
			{
				Version version = null;
				Version bestVersion = null;
				string name = null;
				UTF8String culture = null;
				PublicKeyBase pubKeyT = null;
				AssemblyAttributes attr = AssemblyAttributes.None;

				// A name-only lookup is answered from the shared cache when the name is already
				// present, with no table scan.
				if ((flags & AssemblyNameComparerFlags.Name) != 0)
				{
					name = UTF8String.ToSystemStringOrEmpty(comparand.Name);
					//已存在 Name 的 AssemblyRef 就返回。
					if (flags == AssemblyNameComparerFlags.Name && asmRefCache.TryGetValue(name, out result)) return result;
				}
				if ((flags & AssemblyNameComparerFlags.Version) != 0) version = comparand.Version;
				if ((flags & AssemblyNameComparerFlags.PublicKeyToken) != 0) pubKeyT = comparand.PublicKeyOrToken;
				if ((flags & AssemblyNameComparerFlags.Culture) != 0) culture = comparand.Culture;
				if ((flags & AssemblyNameComparerFlags.ContentType) != 0)
					attr = comparand.Attributes & AssemblyAttributes.ContentType_Mask;

				// Scans row ids from 1 upward and stops at the first row that does not resolve, or
				// at the 24-bit row id limit.
				for (uint rid = 1; rid != 0x01000000; rid++)
				{
					AssemblyRef curr;
					if ((curr = module.ResolveAssemblyRef(rid)) == null) break;
					// Each flag adds one filter. Skipping a filter means its field may differ. For
					// example, Name alone matches both "Foo" 1.0 and "foo" 2.0.
					if ((flags & AssemblyNameComparerFlags.Name) != 0
						&& !StringComparer.OrdinalIgnoreCase.Equals(UTF8String.ToSystemStringOrEmpty(curr.Name), name)) goto LNext;
					if ((flags & AssemblyNameComparerFlags.Version) != 0 && !AssemblyNameComparer.VersionEquals(curr.Version, version))
						goto LNext;
					if ((flags & AssemblyNameComparerFlags.PublicKeyToken) != 0
						&& !PublicKeyBase.TokenEquals(curr.PublicKeyOrToken, pubKeyT))
						goto LNext;
					if ((flags & AssemblyNameComparerFlags.Culture) != 0
						&& !AssemblyNameComparer.CultureEquals(curr.Culture, culture))
						goto LNext;
					if ((flags & AssemblyNameComparerFlags.ContentType) != 0 && (curr.Attributes & AssemblyAttributes.ContentType_Mask) !=
						attr) goto LNext;
					// After the first match, a later match with no version or a lower version is
					// skipped. With "Foo" 1.0 and "foo" 2.0 the result is 2.0, and for equal
					// versions the later row wins. When the version is compared, the last match is
					// kept.
					if (bestVersion != null && (flags & AssemblyNameComparerFlags.Version) == 0)
					{
						var currVersion = curr.Version;
						if (currVersion is null || AssemblyNameComparer.VersionGreaterThan(bestVersion, currVersion)) goto LNext;
					}
					result = curr;
					bestVersion = result.Version;
				LNext:;
				}

				// Only name-only results are cached. GetOrAdd returns the entry stored first, so
				// concurrent lookups agree on one reference.
				if (result != null && flags == AssemblyNameComparerFlags.Name)
				{
					// add to cache
					return asmRefCache.GetOrAdd(name, result);
				}
			}
			return result;
		}

		/// <summary>
		/// Reads a type reference and throws, naming the token, if a lookahead word is left over.
		/// </summary>
		private ITypeDefOrRef ReadTypeRef(ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
		{
			NextWord next = default;
			var result = ReadTypeRef(out _, ref next, flags, kind);
			if (next.HasValue) Throw("Unexpected token: '" + next.Read(out Position position, out _) + "'.", position);
			return result;
		}

		private ITypeDefOrRef ReadTypeRef(ref NextWord next, ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
			=> ReadTypeRef(out _, ref next, flags, kind);

		/// <summary>
		/// Walks a nested reference to its outermost scope. A reference into this module or
		/// assembly is turned into the definition that is found or created. Any other reference is
		/// returned unchanged.
		/// </summary>
		private ITypeDefOrRef ResolveIfMine(TypeRef type, Position typePos)
		{
			var scope = type.ResolutionScope;
			for (; scope is TypeRef currTypeRef; scope = currTypeRef.ResolutionScope)
			{ }
			if (!IsMine(scope)) return type;
			return GetOrCreateType(type, typePos, out _, out _);
		}

		private ITypeDefOrRef ResolveIfMine(IScope scope, TypeRef type, Position typePos)
		{
			if (!IsMine(scope)) return type;
			return GetOrCreateType(type, typePos, out _, out _);
		}

		/// <summary>
		/// Decides whether a scope means this module. A module is compared with the module, an
		/// assembly reference with the module's assembly, and any other scope is cast to ModuleRef
		/// and compared by full name, ignoring case.
		/// </summary>
		private bool IsMine(IScope scope)
		{
			switch (scope.ScopeType)
			{
				case ScopeType.ModuleDef:
					return ModuleEqualityComparer.Equals(module, (ModuleDef)scope, false);
				case ScopeType.AssemblyRef:
					return AssemblyEqualityComparer.Equals(module.Assembly, (AssemblyRef)scope, false);
				default:
					return StringComparer.EqualsOrdinalIgnoreCase(((ModuleRef)scope).FullName, module.FullName);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private TypeRef ReadTypeName(ref NextWord next, IResolutionScope resolutionScope,
			bool allowCorLibNames)
			=> ReadTypeName(ref next, ref resolutionScope, allowCorLibNames);

		/// <summary>
		/// Reads a type name, possibly namespaced and nested with '/', as a TypeRef. When no scope
		/// is given and core library names are allowed, IL primitive keywords map to core library
		/// types and resolutionScope is set to the core library reference. Otherwise a missing
		/// scope becomes this module. Each nested name takes the previous TypeRef as its scope.
		/// </summary>
		private TypeRef ReadTypeName(ref NextWord next, ref IResolutionScope resolutionScope,
			bool allowCorLibNames)
		{
			// Tracks prefix keywords: bit 1 means native has been read and bit 2 means unsigned.
			// "native unsigned int" ends at 3 and gives UIntPtr, "unsigned int32" ends at 2 and
			// gives UInt32, and "native int" ends at 1 and gives IntPtr.
			byte ownerTypeCorLibKeywords = default;
			TypeRef typeRef = null;
			ref ILTokenReader reader = ref this.reader;
			string message;
			Position position = reader.Position;
			bool isSpan;
			if ((message = next.HasValue
				? next.Read(out position, out isSpan)
				: ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.TypeName)) == null || !(message.Length != 0 || isSpan))
			{
				message = "Type name expected.";
			}
			else
			{
				var resolutionScope2 = resolutionScope;
				// A span, or a word that is not a keyword, is a normal name. A keyword without
				// core library permission or with an explicit scope ends up at the syntax error
				// below.
				if (isSpan || !KeywordX.TryParse(message, out var k2)) goto LNoKeyword; // normal scope name
				if (resolutionScope2 is null && allowCorLibNames)
				{
					var corLibTypes = this.corLibTypes;
					CorLibTypeSig corLibSig;
				LNext:
					switch (k2)
					{
						case Keyword.VOID:
							goto LVoid;
						case Keyword.BOOL:
							goto LBool;
						case Keyword.CHAR:
							goto LChar;
						case Keyword.INT:
							goto LInt;
						case Keyword.INT8:
							goto LInt8;
						case Keyword.INT16:
							goto LInt16;
						case Keyword.INT32:
							goto LInt32;
						case Keyword.INT64:
							goto LInt64;
						case Keyword.FLOAT:
							goto LSyntaxErr;
						case Keyword.FLOAT32:
							goto LFloat32;
						case Keyword.FLOAT64:
							goto LFloat64;
						case Keyword.BYTEARRAY:
							goto LSyntaxErr;
						case Keyword.UINT:
							goto LUInt;
						case Keyword.UINT8:
							goto LUInt8;
						case Keyword.UINT16:
							goto LUInt16;
						case Keyword.UINT32:
							goto LUInt32;
						case Keyword.UINT64:
							goto LUInt64;
						case Keyword.TYPEDREF:
							goto LTypedRef;
						case Keyword.FLAGS:
							goto LSyntaxErr;
						case Keyword.CALLCONV:
							goto LSyntaxErr;
						case Keyword.MDTOKEN:
							goto LSyntaxErr;
						case Keyword.OBJECT:
							goto LObject;
						case Keyword.STRING:
							goto LString;
						case Keyword.UNSIGNED:
							// unsigned may appear once, either alone or after native.
							if ((ownerTypeCorLibKeywords & 2) != 0) goto LSyntaxErr;
							ownerTypeCorLibKeywords |= 2;
							break;
						case Keyword.NATIVE:
							// native must be the first keyword, so "unsigned native int" is
							// rejected.
							if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
							ownerTypeCorLibKeywords = 1;
							break;
						default:
							goto LSyntaxErr;
					}
					// After a prefix keyword, the next word must also be a keyword, and the switch
					// runs again on it.
					message = reader.ReadWord(out isSpan);
					if (message is null || 0 == message.Length || isSpan || !KeywordX.TryParse(message, out k2))
					{
						goto LSyntaxErr;
					}
					goto LNext;
				// int is valid only after native, or after native unsigned. The uint, int8, int16,
				// int32 and int64 cases below follow the same pattern, and the unsigned prefix
				// moves the signed forms to their unsigned types.
				LInt:
					if (ownerTypeCorLibKeywords == 3) goto LNativeUInt;
					if (ownerTypeCorLibKeywords != 1) goto LSyntaxErr;
					corLibSig = corLibTypes.IntPtr;
					goto LAddAssemblyRef;
				LUInt:
					if (ownerTypeCorLibKeywords != 1) goto LSyntaxErr;
				LNativeUInt:
					corLibSig = corLibTypes.UIntPtr;
					goto LAddAssemblyRef;
				LVoid:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Void;
					goto LAddAssemblyRef;
				LBool:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Boolean;
					goto LAddAssemblyRef;
				LChar:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Char;
					goto LAddAssemblyRef;
				LInt8:
					if (ownerTypeCorLibKeywords == 2) goto LUInt8x2;
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.SByte;
					goto LAddAssemblyRef;
				LUInt8:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
				LUInt8x2:
					corLibSig = corLibTypes.Byte;
					goto LAddAssemblyRef;
				LInt16:
					if (ownerTypeCorLibKeywords == 2) goto LUInt16x2;
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Int16;
					goto LAddAssemblyRef;
				LUInt16:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
				LUInt16x2:
					corLibSig = corLibTypes.UInt16;
					goto LAddAssemblyRef;
				LInt32:
					if (ownerTypeCorLibKeywords == 2) goto LUInt32x2;
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Int32;
					goto LAddAssemblyRef;
				LUInt32:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
				LUInt32x2:
					corLibSig = corLibTypes.UInt32;
					goto LAddAssemblyRef;
				LInt64:
					if (ownerTypeCorLibKeywords == 2) goto LUInt64x2;
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Int64;
					goto LAddAssemblyRef;
				LUInt64:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
				LUInt64x2:
					corLibSig = corLibTypes.UInt64;
					goto LAddAssemblyRef;
				LFloat32:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Single;
					goto LAddAssemblyRef;
				LFloat64:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Double;
					goto LAddAssemblyRef;
				LObject:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.Object;
					goto LAddAssemblyRef;
				LString:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.String;
					goto LAddAssemblyRef;
				LTypedRef:
					if (ownerTypeCorLibKeywords != 0) goto LSyntaxErr;
					corLibSig = corLibTypes.TypedReference;
				// A primitive is always scoped to the core library reference. If that library's
				// entry is a definition, a new reference with the same namespace and name is made
				// so that the result is always a TypeRef.
				LAddAssemblyRef:
					resolutionScope = UpdateRowId(corLibAsmRef);
					var cType = corLibSig.TypeDefOrRef;
					return cType is TypeRef cTypeRef ? cTypeRef : new TypeRefUser(module, ((TypeDef)cType).Namespace, ((TypeDef)cType).Name, resolutionScope);
				}
			LSyntaxErr:
				message = string.Format(ownerTypeCorLibKeywords == 0
					? "Type reference expected. Unexpected keyword '{0}'."
					: "Unexpected keyword '{0}'. Type reference expected. Unknown type with 'unsigned' and/or 'native'.", message);
				goto LThrow;
			LNoKeyword:;
				StringBuilder sb = null;
				// A missing scope defaults to this module, and the caller's scope variable is
				// updated to match.
				if (resolutionScope2 is null) resolutionScope = resolutionScope2 = module;
				int currChar;
				while (true)
				{
					// A dot straight after a word, with no whitespace, means the word is part of
					// the namespace. For "A.B.C" the namespace grows to "A.B" and C becomes the
					// name.
					if ((currChar = reader.CompareReadNoSkipWhite('.')) == -2)
					{
						if (sb is null) sb = StringBuilderCache.Acquire(message.Length);
						else if (sb.Length != 0) sb.Append('.');
						sb.Append(message);
					}
					else
					{
						// The word before a non-dot character is the type name. The builder is
						// released into the namespace string, so the next nested name starts with
						// an empty namespace.
						typeRef = new TypeRefUser(module,
							sb is null ? UTF8String.Empty : UTF8StringPool.Intern(StringBuilderCache.GetStringAndRelease(ref sb)), UTF8StringPool.Intern(message), resolutionScope2);
						// '/' means a nested type follows. It is consumed, and the next name is
						// read with this TypeRef as its scope. For example, "A.B/C" makes C nested
						// in A.B.
						if ('/' != currChar) return typeRef;
						reader.MoveNextNoSkipWhite();
					}

					message = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.TypeName);
					if (message == null) break;
					if ((message.Length | (isSpan ? 1 : 0)) == 0) break; // terminal word
					// Inside a dotted or nested name, a plain keyword or opcode word is rejected.
					// Quoted spans may use such words.
					if (!isSpan && (KeywordX.IsDefined(message) || OpCodeX.IsDefined(message))) goto LSyntaxErr;
					// Only a name read after '/' changes the scope. Parts read after a dot stay in
					// the namespace.
					if (currChar != -2) resolutionScope2 = typeRef;
				}
				message = "Type name expected.";
			}
		LThrow:;
			throw this.Error(message, position);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private TypeSig ReadTypeSig(ITypeOrMethodDef gpp, ref NextWord next, in ListBuilder<GenericParam> methodGenParams, ReadTypeSigFlags flags = default, TypeDefKind kind = TypeDefKind.None)
			=> ReadTypeSig(gpp, ref next, out _, out _, out _, in methodGenParams, flags, kind);

		/// <summary>
		/// Parses "&lt;type, type, ...&gt;" into a list of type signatures. Each argument is
		/// validated, and an argument that cannot be judged yet is queued in the merger's pending
		/// generic arguments, along with its file and position, for a later check.
		/// </summary>
		private List<TypeSig> ReadGenericArguments(ITypeOrMethodDef gpp)
		{
			NextWord next = default;
			int currentChar;
			ref ILTokenReader reader = ref this.reader;
			Position position;
			string message;
			// One pending record, holding this file's name, is reused and refilled with each
			// argument's position and type before it is queued.
			PendingGenArgType currentPending = new() { FileName = reader.FileName };
			if (reader.Read(out position) != '<')
			{
				message = "Generic arguments expected.";
			}
			else
			{
				TypeSig currType;
				var result = new List<TypeSig>();
				ref var pendingGenArgTypes = ref merger.pendingGenArgTypes;
				do
				{
					reader.SkipBlanks();
					position = reader.Position;
					currType = ReadTypeSig(gpp, ref next, ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
					if (next.HasValue) goto LUnknown;
					// The validity check returns 0 for invalid, 1 for valid, and any other value
					// when the answer depends on types that are not yet complete.
					if ((currentChar = currType.IsValidGenericTypeArgument(ref this)) == 0)
					{
						message = "Invalid generic argument.";
						goto LErrOk;
					}
					if (currentChar != 1)
					{
						currentPending.Position = position;
						currentPending.Value = currType;
						ConcurrentListBuilderX.Add(pendingGenArgTypes, currentPending);
					}

					// Each argument is registered with the module before it is stored.
					result.Add(UpdateRowId(currType));
				}
				while ((currentChar = reader.Read(out position)) == ',');
				// end of '<', read '>'
				if (currentChar == '>') return result;
				if (currentChar == -1)
				{
					message = "Unclosed generic arguments scope.";
					goto LErrOk;
				}
			LUnknown:;
				message = "Unexpected token in generic argument list.";
			}
		LErrOk:;
			throw this.Error(message, position);
		}

		/// <summary>
		/// Parses "(type, type, ...)" into parameter type signatures. "()" gives an empty list.
		/// Only numbered generic parameter forms are accepted, and next hands back any lookahead
		/// left after the last parameter.
		/// </summary>
		private List<TypeSig> ReadMethodParamSig(ITypeOrMethodDef gpp, out NextWord next)
		{
			int currentChar;
			string message;
			ref ILTokenReader reader = ref this.reader;
			Position position;
			if (reader.Read(out position) != '(')
			{
				message = "Method parameters expected.";
			}
			else
			{
				next = default;
				var methodParams = new List<TypeSig>();
				// zero param, try read ')'
				if ((currentChar = reader.CompareRead(')')) != -2)
				{
					if (currentChar == -1) goto LUnclosed;
					do
					{
						TypeSig paramSig;
						// A null signature here means no parameter type could be read, and the
						// error is reported at the position of the opening parenthesis.
						if ((paramSig = ReadTypeSig(gpp, ref next, ReadTypeSigFlags.VarNumOnly, TypeDefKind.None)) is null)
						{
							message = "Method parameter type signature expected.";
							goto LError;
						}
						methodParams.Add(paramSig);
						// comma, read next param, else read ')'
						currentChar = reader.Read();
					}
					while (currentChar == ',');
					if (currentChar != ')')
						goto LUnexpected;
				}
				return methodParams;
			LUnexpected:
				if (currentChar != -1)
				{
					message = "Unexpected token. Method parameter type signature expected. Unclosed method parameter signature span.";
					goto LError;
				}
			LUnclosed:;
				message = "Unclosed method parameter signature span.";
			}
		LError:;
			throw this.Error(message, position);
		}

		/// <summary>
		/// Reads a dotted name and throws if a word is left in the lookahead, naming the kind of
		/// name that was read.
		/// </summary>
		private string ReadDottedName(ref Position currentPos, out bool isSpan, NameOwnerCode code)
		{
			NextWord next = default;
			var result = ReadDottedName(ref next, ref currentPos, out isSpan, code);
			if (next.HasValue)
				this.Throw("Unexpected token after " + code.GetName() + ": '"
					+ next.Read(out currentPos, out _) + "'.", currentPos);
			return result;
		}

		/// <summary>
		/// Throws an <see cref="ILFormatException"/> at the current reading position.
		/// </summary>
		/// <exception cref="ILFormatException" />
		internal void Throw(string message)
		{
			ref ILTokenReader reader = ref this.reader;
			throw new ILFormatException(message, reader.Position, reader.FileName);
		}

		/// <summary>
		/// Throws an <see cref="ILFormatException"/> at <paramref name="position"/>.
		/// </summary>
		/// <exception cref="ILFormatException" />
		internal void Throw(string message, Position position)
			=> throw new ILFormatException(message, position, reader.FileName);

		/// <summary>
		/// Creates an <see cref="ILFormatException"/> for <paramref name="position"/> in the file being read.
		/// </summary>
		/// <param name="message">The error message</param>
		/// <param name="position">The reading position</param>
		internal ILFormatException Error(string message, Position position)
			=> new(message, position, reader.FileName);

		/// <summary>
		/// Logs the error, the <see cref="SequencePoint.Document"/> is this <see cref="ILReader"/>.File, and the
		/// <see cref="SequencePoint.StartLine"/> and <see cref="SequencePoint.StartColumn"/> are <paramref name="position"/>.
		/// </summary>
		/// <param name="message">The error message</param>
		/// <param name="position">The reading position</param>
		internal void LogError(string message, Position position)
			=> merger.logger.Error(message, reader.FileName, in position);

		/// <summary>
		/// Gives a metadata row to the module's UpdateRowId and returns it, keeping the row's type.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private T UpdateRowId<T>(T tableRow) where T : IMDTokenProvider
			=> module.UpdateRowId(tableRow);

		/// <summary>
		/// Parses ".custom ctor" with an optional "= { args }" or "= ( blob )", and adds the
		/// attribute to caList. An attribute whose arguments refer to types that are not yet known
		/// is queued in the merger's pending list, at the position of the constructor.
		/// </summary>
		[SecuritySafeCritical]
		private unsafe void ReadCustom(ITypeOrMethodDef gpp, CustomAttributeCollection caList)
		{
			NextWord next = default;
			bool isPending = false;
			ListBuilder<CAArgument> ctorArgs = default;
			ListBuilder<CANamedArgument> namedArgs = default;
			CustomAttribute ca;
			ref ILTokenReader reader = ref this.reader;
			reader.SkipBlanks();
			Position position;
			ICustomAttributeType caType;
			int currChar;
			string message;
			// start is the position of the constructor and is kept for the pending record.
			// position is moved along as tokens are read.
			Position start = position = reader.Position;
			var ctor = ReadCtorRef(gpp, ref position, ref next);
			// The constructor may be a member reference, a method definition or a method spec, and
			// whichever one it is becomes the attribute type.
			if ((caType = ctor as MemberRef) is null && (caType = ctor as MethodDef) is null)
			{
				caType = (ICustomAttributeType)(ctor as MethodSpec);
			}
			UpdateRowId(caType);
			if (reader.CompareRead('=') == -2)
			{
				if ((currChar = reader.CompareRead('{', out position)) == -2)
				{
					// The argument builders are disposed in the finally blocks even when parsing
					// throws. Their contents are copied into the attribute before they are
					// disposed.
					try
					{
						try
						{
							// Named arguments are read only when ReadCACtorArgs returns false.
							// ReadCANamedArgs gets isPending by pointer so that it can also set
							// the flag.
							if (!ReadCACtorArgs(ref ctorArgs, gpp, ref next, out isPending))
							{
								ReadCANamedArgs(ref namedArgs, gpp, ref next, &isPending);
							}
							ca = new CustomAttribute(caType);
							ctorArgs.AddTo(ca.ConstructorArguments);
							namedArgs.AddTo(ca.NamedArguments);
							goto LAdd;
						}
						finally
						{
							namedArgs.Dispose();
						}
					}
					finally
					{
						ctorArgs.Dispose();
					}
				}
				if (currChar != '(')
				{
					message = currChar == -1
						? "Custom attribute arguments expected."
						: "Unexpected token. Custom attribute arguments expected.";
					goto LError;
				}
				byte[] blob;
				// An empty blob, or one holding only the prolog, gives the same attribute as
				// having no arguments.
				if (!IsCustomAttributeBlobEmpty(blob = reader.ReadBlob()))
				{
					ca = new CustomAttribute(caType, blob);
					goto LAdd;
				}
			}
			// Reached when there is no '=' or the blob is empty: the attribute has no arguments.
			ca = new CustomAttribute(caType);
		LAdd:;
			if (!next.HasValue)
			{
				// The pending record is queued before the attribute is added, so the later check
				// covers this attribute as well.
				if (isPending)
				{
					PendingCA pendingCa = default;
					pendingCa.CA = ca;
					pendingCa.FileName = reader.FileName;
					pendingCa.Position = start;
					ConcurrentListBuilderX.Add(merger.pendingCAs, pendingCa);
				}
				AddCustomAttribute(ca, module, caList, module, gpp, ref this);
				return;
			}
			message = "Unexpected token.";
			position = next.Position;
		LError:;
			Throw(message, position);
		}

		/// <summary>
		/// An empty blob, or a prolog followed by no named arguments.
		/// </summary>
		[SecuritySafeCritical]
		private static unsafe bool IsCustomAttributeBlobEmpty(byte[] blob)
		{
			// Only lengths 0 and 4 can be empty. A 4-byte blob with prolog 0x0001 and a zero count
			// of named arguments is empty.
			long length = blob.Length;
			if (length == 0) return true;
			if (length != 4) return false;
			fixed (byte* p = &blob[0])
			{
				// Reads the 4 bytes as one machine-order integer, so on a little-endian machine
				// the bytes 01 00 00 00 read as 1.
				return *(uint*)p == 1u;
			}
		}

		private sealed class GenericNameSig
		{
			internal GenericSig RootGenSig;
			internal TypeSig Sig;
		}

		/// <summary>
		/// Type codes for constants and custom attribute arguments, stored in a byte. Const (0)
		/// means the type comes from the item itself, and ReadData uses it as the result for a word
		/// that is not a type.
		/// </summary>
		private enum ConstOrCAArgType : byte
		{
			Const = 0,
			NullRef = 1,
			Bool = 2,
			Char = 3,
			I1 = 4,
			U1 = 5,
			I2 = 6,
			U2 = 7,
			I4 = 8,
			U4 = 9,
			I8 = 10,
			U8 = 11,
			R4 = 12,
			R8 = 13,
			String = 14,
			Object = 28,
			Type = 15,
			ArrayAddend = 27,
			BoolArray = 29,
			CharArray = 30,
			I1Array = 31,
			U1Array = 32,
			I2Array = 33,
			U2Array = 34,
			I4Array = 35,
			U4Array = 36,
			I8Array = 37,
			U8Array = 38,
			R4Array = 39,
			R8Array = 40,
			StringArray = 41,
			TypeArray = 42,
			EnumArray = 43,
			ObjectArray = 55,
		}

		[Flags]
		private enum ReadConstantFlags : byte
		{
			ReadCAArgument = 1,
			Recursion = 2,
		}

		[Flags]
		private enum ReadMethodRefFlags : byte
		{
			GenArity = 1,
			/// <summary>
			/// Sig is 3, so setting it also sets the GenArity bit.
			/// </summary>
			Sig = 3,
			Semantics = 4,
		}

		[Flags]
		private enum ReadTypeRefFlags : byte
		{
			AllowCorLibKeywords = 1,
			AllowClassOrValueTypeSig = 2,
			NextIsAsmRef = 4,
		}

		[Flags]
		private enum ReadTypeSigFlags : byte
		{
			AllowTypeDefOrRef = 1,
			ReadingMethodDef = 2,
			NextIsResScope = 4,
			AllowPinned = 8,
			AllowFnPtr = 16,
			AllowArrayBracesToBeAsmRef = 32,
			VarNumOnly = 64,
			/// <summary>
			/// 127 sets all seven flag bits above.
			/// </summary>
			All = 127,
		}
	}
}
