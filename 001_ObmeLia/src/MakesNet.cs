// IlTokenReader.cs imports this class with "using static MakesNet.MakesNet"; nothing in it is used.
namespace MakesNet
{
    internal static class MakesNet { }
}
