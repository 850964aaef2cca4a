/*
 * Reorders text into visual display order using the bidi algorithm. A single lazily created
 * instance loads the character type table and the bracket table from streaming assets. Convert
 * splits the text on Environment.NewLine and passes each line through ConvertParagraph.
 * ConvertParagraph gets per-char types, bracket types and bracket values, runs Bidi on them, then
 * rebuilds the line by taking source characters in the order getReordering returns.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;

public class BidiConvert
{
    private static BidiConvert instance;
    private BidiCharmap charmap;
    private BidiBracketMap bracketmap;
    private sbyte baseDirection = Bidi.implicitEmbeddingLevel;

    private BidiConvert(String symFileName, String braFileName)
    {
        this.charmap = new BidiCharmap(symFileName);
        this.bracketmap = new BidiBracketMap(braFileName);
    }

    public static BidiConvert Instance
    {
        get
        {
            // Both table files are read on first access, so a missing or unreadable file throws
            // from this getter.
            if (instance == null)
                instance = new BidiConvert(Path.Combine(UnityEngine.Application.streamingAssetsPath, "unicodesym.txt"), Path.Combine(UnityEngine.Application.streamingAssetsPath, "unicodebra.txt"));
            return instance;

        }
    }

    public string ConvertParagraph(string str)
    {
        if (string.IsNullOrEmpty(str)) return str;

        StringBuilder result = new StringBuilder();

        sbyte[] chars = this.charmap.getCodes(str);
        sbyte[] brackets = this.bracketmap.getBracketTypes(str);
        int[] brackets_value = this.bracketmap.getBracketValues(str);

        Bidi b = new Bidi(chars, brackets, brackets_value, this.baseDirection);

        // A single line-break entry equal to the length treats the whole paragraph as one line;
        // reordered[i] is the source index of the character shown at position i.
        int[] reordered = b.getReordering(new int[] { chars.Length });

        for (int i = 0; i < str.Length; i++)
        {
            result.Append(str[reordered[i]]);
        }

        return result.ToString();
    }

    public string Convert(string str)
    {
        if (string.IsNullOrEmpty(str)) return str;

        // Each line is reordered on its own and the lines are joined back in their original order,
        // so reordering never moves text across line breaks.
        string[] lines = str.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++)
        {
            lines[i] = this.ConvertParagraph(lines[i]);

        }

        return string.Join(Environment.NewLine, lines);
    }
}
