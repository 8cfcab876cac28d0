using System.Collections.Generic;
using System.Text;

namespace JALNERO.Core.Starmap
{
    /// <summary>
    /// Names for generated star systems (hubs). Hub: a pronounceable name of two or three
    /// syllables, e.g. "Karvos" or "Telumar"; HubCode: a catalogue code such as "KR-27" (used where
    /// names would not read well). Names are drawn with UnityEngine.Random and never repeat within
    /// one generator.
    /// </summary>
    public class NameGenerator
    {
        public enum Mode
        {
            Hub,
            HubCode
        }

        private static readonly string[] starts = {
            "Ka", "Ve", "Tor", "Ari", "Bel", "Cor", "Dra", "El", "Fen", "Gal", "Hel", "Ix", "Jor", "Kel",
            "Lyr", "Mar", "Nev", "Or", "Pra", "Quin", "Ras", "Sol", "Tel", "Ul", "Var", "Wex", "Xan", "Yor", "Zer",
            "Al", "Bri", "Cal", "Dun", "Eri", "Hal", "Mir", "Nor", "Sar", "Thal", "Vos"
        };

        private static readonly string[] middles = {
            "a", "e", "i", "o", "u", "an", "ar", "el", "en", "is", "or", "um", "ir", "al", "ys"
        };

        private static readonly string[] ends = {
            "dor", "nis", "ros", "tar", "vos", "mar", "lon", "rax", "thus", "ria", "nae", "dus", "ion",
            "gar", "lis", "mos", "pha", "rin", "sus", "tis", "ven", "xa", "zar", "cyon", "dia"
        };

        private const string codeLetters = "ABCDEFGHJKLMNPRSTVWXZ";

        private readonly Mode mode;
        private readonly HashSet<string> used = new HashSet<string>();

        public NameGenerator(Mode mode)
        {
            this.mode = mode;
        }

        public string generate()
        {
            string name = null;
            for (int attempt = 0; attempt < 200; attempt++)
            {
                name = mode == Mode.HubCode ? makeCode() : makeName();
                if (used.Add(name))
                {
                    return name;
                }
            }
            // Every try was taken already: number the last one.
            int n = 2;
            while (!used.Add(name + " " + n))
            {
                n++;
            }
            return name + " " + n;
        }

        private static string pick(string[] from)
        {
            return from[UnityEngine.Random.Range(0, from.Length)];
        }

        private static string makeName()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(pick(starts));
            // About one name in three gets a middle syllable.
            if (UnityEngine.Random.Range(0, 3) == 0)
            {
                sb.Append(pick(middles));
            }
            sb.Append(pick(ends));
            return sb.ToString();
        }

        private static string makeCode()
        {
            char a = codeLetters[UnityEngine.Random.Range(0, codeLetters.Length)];
            char b = codeLetters[UnityEngine.Random.Range(0, codeLetters.Length)];
            int number = UnityEngine.Random.Range(10, 100);
            return a.ToString() + b + "-" + number;
        }
    }
}
