// Stand-in for an obfuscator's hidden-string helpers, which no registry serves. It holds no
// strings: every id reads as an empty string, and the check answers true.

namespace rEudD4C2Qwsey2XpBT
{
    public static class lSwTqmoOaBbSfFVum2
    {
        public static string nt9YDiImcp(int id)
        {
            return string.Empty;
        }

        public static bool TycYn2QW7i(int id)
        {
            return true;
        }
    }
}

public static class StringTable
{
    public static string Get(int id)
    {
        return string.Empty;
    }

    public static class StringResources
    {
        public static string kjYoXO2uA(int id)
        {
            return string.Empty;
        }
    }
}
