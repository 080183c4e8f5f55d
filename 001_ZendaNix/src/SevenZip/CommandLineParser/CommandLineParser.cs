/*
 * Holds plain data for command-line switch parsing. SwitchResult records whether a switch was
 * present, its minus flag, trailing strings and a char index. CommandForm pairs a switch ID with a
 * post-string mode, and CommandSubCharsSet holds allowed characters with an empty-allowed flag.
 */
using System.Collections;

namespace SevenZip.CommandLineParser
{
    public class SwitchResult
    {
        public bool ThereIs;
        public bool WithMinus;
        public ArrayList PostStrings = new ArrayList();
        public int PostCharIndex;

        public SwitchResult()
        {
            ThereIs = false;
        }
    }

    public class CommandForm
    {
        public string IDString = "";
        public bool PostStringMode = false;
        
        public CommandForm(string idString, bool postStringMode)
        {
            IDString = idString;
            PostStringMode = postStringMode;
        }
    }
    class CommandSubCharsSet
    {
        public string Chars = "";
        public bool EmptyAllowed;
    }
}
