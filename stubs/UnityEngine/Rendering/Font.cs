// Stand-in for Unity's Font: holds its glyph table and draws nothing.
namespace UnityEngine
{
    public struct CharacterInfo { public int index; }

    public sealed class Font : Object
    {
        public CharacterInfo[] characterInfo { get; set; }
    }
}
