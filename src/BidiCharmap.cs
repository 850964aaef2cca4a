/*
 * Maps characters to numeric bidirectional type codes using a range table read from a binary file.
 * The constructor reads 5-byte records (a little-endian 32-bit range start, then one type byte)
 * into two parallel arrays. The getCodes overloads and convert look up each char through
 * getMappedChar, which binary-searches the start array and picks the entry with the largest start
 * not above the char. The dump methods write readable text to a StreamWriter. The lookup only
 * works if the file lists its start values in ascending order, as Array.BinarySearch requires.
 */
using System;
using System.IO;
using System.Text;

public class BidiCharmap
{
    // Directional types as returned by CharType

    private const sbyte L = 0;
    private const sbyte LRE = 1;
    private const sbyte LRO = 2;
    private const sbyte R = 3;
    private const sbyte AL = 4;
    private const sbyte RLE = 5;
    private const sbyte RLO = 6;
    private const sbyte PDF = 7;
    private const sbyte EN = 8;
    private const sbyte ES = 9;
    private const sbyte ET = 10;
    private const sbyte AN = 11;
    private const sbyte CS = 12;
    private const sbyte NSM = 13;
    private const sbyte BN = 14;
    private const sbyte B = 15;
    private const sbyte S = 16;
    private const sbyte WS = 17;
    private const sbyte ON = 18;
    private const sbyte RLI = 20;
    private const sbyte LRI = 19;
    private const sbyte FSI = 21;
    private const sbyte PDI = 22;

    private static readonly String[] typenames = Bidi.typenames;
    private const sbyte TYPE_MIN = L;
    private const sbyte TYPE_MAX = PDI;

    protected String name;

    /// <summary>
    /// Parallel arrays: newind[i] is the first code point of a range and newmap[i] is the type code
    /// for that range.
    /// </summary>
    int[] newind;
    sbyte[] newmap;

    public BidiCharmap(String filename)
    {
        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
            // Each record is 5 bytes, so a 50-byte file gives 10 entries; a file whose length is
            // not a multiple of 5 leaves a partial record that ReadInt32 throws
            // EndOfStreamException on.
            this.newind = new int[fs.Length / 5];
            this.newmap = new sbyte[fs.Length / 5];
            using (BinaryReader reader = new BinaryReader(fs, new ASCIIEncoding()))
            {
                int i = 0;
                while (reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    int baseInt = reader.ReadInt32();
                    // ReadByte returns 0 to 255, and the cast keeps the low 8 bits as a signed
                    // value.
                    sbyte b = (sbyte)reader.ReadByte();

                    this.newind[i] = baseInt;
                    this.newmap[i] = b;

                    i++;
                }

            }
        }
    }

    public sbyte[] getCodes(String str)
    {
        return getCodes(str.ToCharArray());
    }

    public sbyte[] getCodes(char[] chars)
    {
        return getCodes(chars, 0, chars.Length);
    }

    public sbyte[] getCodes(char[] chars, int charstart, int count)
    {
        sbyte[] result = new sbyte[count];
        convert(chars, charstart, result, 0, count);
        return result;
    }

    public String getName()
    {
        return name;
    }

    protected static void dumpChar(int i, StreamWriter w)
    {
        // Printable ASCII is written as is, and comma, hyphen and space as bracketed names;
        // anything else is written in hex, for example 1488 becomes 0x5D0.
        char c = (char)i;
        if (c == ',')
        {
            w.Write("[comma]");
        }
        else if (c == '-')
        {
            w.Write("[hyphen]");
        }
        else if (c == ' ')
        {
            w.Write("[space]");
        }
        else if (i > 0x20 && i < 0x7f)
        {
            w.Write(c);
        }
        else
        {
            w.Write(String.Format("0x{0}",i.ToString("X")));
        }
    }

    /// <summary>
    /// Finds the range containing a code point: with starts {0, 65, 1424}, the value 65 matches
    /// index 1 exactly, and 100 falls between 65 and 1424, so it gets the type stored for 65.
    /// </summary>
    private sbyte getMappedChar(int index)
    {
        // get binary searched index
        int resultedIndex = Array.BinarySearch(this.newind, index);

        // (number was not found exactly)
        if (resultedIndex < 0)
        {

            // The complement of a negative BinarySearch result is the index of the first start
            // greater than the key, so the entry just before it holds the range the key falls in;
            // a key below every start gets L.
            resultedIndex = ~resultedIndex;
            if (resultedIndex == 0)
                return L;

            // if it should be the last element
            if (resultedIndex > this.newind.Length)
                return this.newmap[this.newind.Length - 1];
            else
                return this.newmap[resultedIndex - 1];
        }

        return this.newmap[resultedIndex];
    }

    public void dumpInfo(StreamWriter w)
    {
        w.Write(name);
        w.WriteLine();
        w.WriteLine();
    }

    public void convert(char[] chars, int charStart,
                        sbyte[] codes, int codeStart, int count)
    {
        for (int i = 0; i < count; ++i)
        {
            // Each char is widened to its UTF-16 code unit value, so surrogate pairs are looked up
            // as two separate units.
            codes[codeStart + i] = getMappedChar(chars[charStart + i]);
        }
    }

    public void dumpCodes(StreamWriter w, sbyte[] codes)
    {
        StringBuilder outt = new StringBuilder();
        outt.Append("[");
        foreach (sbyte b in codes)
        {
            // Each code is written as its number followed by its typenames entry.
            outt.Append(b.ToString() + " " + typenames[(sbyte)b] + ", ");
        }
        int len = codes.Length;
        if (len > 2)
        {
            outt.Length = outt.Length - 2;
        }

        outt.Append("]");
        w.WriteLine(outt.ToString());
    }
}
