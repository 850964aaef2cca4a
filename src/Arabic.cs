/*
 * Shapes Arabic text for display by replacing each letter from U+0621 to U+064A with the
 * presentation form its neighbours call for, and by merging a lam followed by an alef into one
 * lam-alef ligature. process is the public entry. It calls linkText, which copies the string into
 * a StringBuilder, lets internalLinkText rewrite it in place while counting the characters that
 * ligatures drop, and then cuts off the unused tail. Each static table is indexed by offset from
 * the first code point of its range, so a table must stay in step with its range. Characters
 * outside the tables pass through unchanged, and nothing is reordered.
 */
using System.Text;

public static class Arabic
{
    static private char LAM_CHAR = 'ل';
    static private char[] LINK_MAP_RANGE = new char[2] { 'ء', 'ي' };
    /// <summary>
    /// Holds one form for each code point from U+0621, indexed like CHAR_LINK_TYPE; linkChar
    /// reaches a letter's other forms by adding an ArType value from 0 to 3 to this entry.
    /// </summary>
    static private char[] LINK_MAP = new char[] {
        'ﺀ', 'ﺁ', 'ﺃ', 'ﺅ', 'ﺇ', 'ﺉ', 'ﺍ', 'ﺏ', 'ﺓ', 'ﺕ',
        'ﺙ', 'ﺝ', 'ﺡ', 'ﺥ', 'ﺩ', 'ﺫ', 'ﺭ', 'ﺯ', 'ﺱ', 'ﺵ',
        'ﺹ', 'ﺽ', 'ﻁ', 'ﻅ', 'ﻉ', 'ﻍ', 'ػ', 'ؼ', 'ؽ', 'ؾ',
        'ؿ', 'ـ', 'ﻑ', 'ﻕ', 'ﻙ', 'ﻝ', 'ﻡ', 'ﻥ', 'ﻩ', 'ﻭ',
        'ﻯ', 'ﻱ'
    };
    static private char[] UNLINK_MAP_RANGE = new char[2] { 'ﺀ', 'ﻴ' };
    /// <summary>
    /// Maps each presentation form from U+FE80 to U+FEF4 back to its base letter with one entry per
    /// form, so a letter with four forms appears four times in a row.
    /// </summary>
    static private char[] UNLINK_MAP = new char[] {
        'ء',
        'آ', 'آ',
        'أ', 'أ',
        'ؤ', 'ؤ',
        'إ', 'إ',
        'ئ', 'ئ', 'ئ', 'ئ',
        'ا', 'ا',
        'ب', 'ب', 'ب', 'ب',
        'ة', 'ة',
        'ت', 'ت', 'ت', 'ت',
        'ث', 'ث', 'ث', 'ث',
        'ج', 'ج', 'ج', 'ج',
        'ح', 'ح', 'ح', 'ح',
        'خ', 'خ', 'خ', 'خ',
        'د', 'د',
        'ذ', 'ذ',
        'ر', 'ر',
        'ز', 'ز',
        'س', 'س', 'س', 'س',
        'ش', 'ش', 'ش', 'ش',
        'ص', 'ص', 'ص', 'ص',
        'ض', 'ض', 'ض', 'ض',
        'ط', 'ط', 'ط', 'ط',
        'ظ', 'ظ', 'ظ', 'ظ',
        'ع', 'ع', 'ع', 'ع',
        'غ', 'غ', 'غ', 'غ',
        'ف', 'ف', 'ف', 'ف',
        'ق', 'ق', 'ق', 'ق',
        'ك', 'ك', 'ك', 'ك',
        'ل', 'ل', 'ل', 'ل',
        'م', 'م', 'م', 'م',
        'ن', 'ن', 'ن', 'ن',
        'ه', 'ه', 'ه', 'ه',
        'و', 'و',
        'ى', 'ى',
        'ي', 'ي', 'ي', 'ي'
    };
    static private char[] LAMALEF_LINK_MAP_RANGE = new char[2] { 'آ', 'ا' };
    /// <summary>
    /// Indexed by offset from U+0622; isAlefChar lets only indices 0, 1, 3 and 5 reach it, and
    /// linkLamAlef adds 0 or 1 to that entry.
    /// </summary>
    static private char[] LAMALEF_LINK_MAP = new char[] { 'ﻵ', 'ﻷ', 'ؤ', 'ﻹ', 'ئ', 'ﻻ' };
    static private char[] LAMALEF_UNLINK_MAP_RANGE = new char[2] { 'ﻵ', 'ﻼ' };
    static private char[] LAMALEF_UNLINK_MAP = new char[] { 'آ', 'آ', 'أ', 'أ', 'إ', 'إ', 'ا', 'ا' };
    /// <summary>
    /// The numeric values matter: linkChar adds them as offsets, and internalLinkText relies on
    /// FINAL | INITIAL equalling MEDIAL (1 | 2 = 3).
    /// </summary>
    enum ArType
    {
        ISOLATED,
        FINAL,
        INITIAL,
        MEDIAL
    };

    enum Position
    {
        NONE,
        BEFORE,
        DUAL,
        CAUSING
    };
    /// <summary>
    /// BEFORE letters can join only to the letter before them, DUAL letters join on both sides, a
    /// CAUSING character passes through unchanged but makes the next letter join to it, and NONE
    /// never joins.
    /// </summary>
    static private Position[] CHAR_LINK_TYPE = new Position[]{
        Position.NONE,	// 1569 	[0x0621]
        Position.BEFORE,	// 1570 	[0x0622]
        Position.BEFORE,	// 1571 	[0x0623]
        Position.BEFORE,	// 1572 	[0x0624]
        Position.BEFORE,	// 1573 	[0x0625]
        Position.DUAL,	// 1574 	[0x0626]
        Position.BEFORE,	// 1575 	[0x0627]
        Position.DUAL,	// 1576 	[0x0628]
        Position.BEFORE,	// 1577 	[0x0629]
        Position.DUAL,	// 1578 	[0x062A]
        Position.DUAL,	// 1579 	[0x062B]
        Position.DUAL,	// 1580 	[0x062C]
        Position.DUAL,	// 1581 	[0x062D]
        Position.DUAL,	// 1582 	[0x062E]
        Position.BEFORE,	// 1583 	[0x062F]
        Position.BEFORE,	// 1584 	[0x0630]
        Position.BEFORE,	// 1585 	[0x0631]
        Position.BEFORE,	// 1586 	[0x0632]
        Position.DUAL,	// 1587 	[0x0633]
        Position.DUAL,	// 1588 	[0x0634]
        Position.DUAL,	// 1589 	[0x0635]
        Position.DUAL,	// 1590 	[0x0636]
        Position.DUAL,	// 1591 	[0x0637]
        Position.DUAL,	// 1592 	[0x0638]
        Position.DUAL,	// 1593 	[0x0639]
        Position.DUAL,	// 1594 	[0x063A]
        Position.NONE,	// 1595 	[0x063B]
        Position.NONE,	// 1596 	[0x063C]
        Position.NONE,	// 1597 	[0x063D]
        Position.NONE,	// 1598 	[0x063E]
        Position.NONE,	// 1599 	[0x063F]
        Position.CAUSING,	// 1600 	[0x0640] 	(to make tatweel)
        Position.DUAL,	// 1601 	[0x0641]
        Position.DUAL,	// 1602 	[0x0642]
        Position.DUAL,	// 1603 	[0x0643]
        Position.DUAL,	// 1604 	[0x0644]
        Position.DUAL,	// 1605 	[0x0645]
        Position.DUAL,	// 1606 	[0x0646]
        Position.DUAL,	// 1607 	[0x0647]
        Position.BEFORE,	// 1608 	[0x0648]
        Position.DUAL,	// 1609 	[0x0649]
        Position.DUAL	// 1610 	[0x064A]
    };
    static bool isAlefChar(char a)
    {
        return a == 'ا' || a == 'آ' || a == 'إ' || a == 'أ';
    }

    static bool isLamChar(char a)
    {
        return a == LAM_CHAR;
    }

    static bool isLamAlefChar(char a)
    {
        return a >= 'ﻵ' && a <= 'ﻼ';
    }

    /// <summary>
    /// Covers U+064B to U+065E. These marks are skipped in the lookahead and leave the joining
    /// state unchanged, so the letters on either side of them still join.
    /// </summary>
    static bool isTransparentChar(char a)
    {
        return a >= 'ً' && a <= '\u065E';
    }

    static bool inLinkRange(char a)
    {
        return a >= LINK_MAP_RANGE[0] && a <= LINK_MAP_RANGE[1];
    }

    static bool inUnlinkRange(char a)
    {
        return (a >= UNLINK_MAP_RANGE[0] && a <= UNLINK_MAP_RANGE[1]) || isLamAlefChar(a);
    }
    static bool isLinkableBefore(char a)
    {
        if (!inLinkRange(a)) return false;

        var z = CHAR_LINK_TYPE[a - LINK_MAP_RANGE[0]];
        return z == Position.BEFORE || z == Position.DUAL || z == Position.CAUSING;
    }

    static bool isLinkableAfter(char a)
    {
        if (!inLinkRange(a)) return false;

        var z = CHAR_LINK_TYPE[a - LINK_MAP_RANGE[0]];
        return z == Position.DUAL || z == Position.CAUSING;
    }

    static Position getCharLinkType(char a)
    {
        if (!inLinkRange(a))
            return Position.NONE;

        var with_acalc = a - LINK_MAP_RANGE[0];
        return CHAR_LINK_TYPE[with_acalc];
    }

    /// <summary>
    /// BEFORE letters have only two forms, so sprev % 2 folds INITIAL (2) to offset 0 and MEDIAL
    /// (3) to offset 1. For example, an alef after a joining letter gets its LINK_MAP entry + 1.
    /// DUAL letters take all four offsets.
    /// </summary>
    static char linkChar(char a, ArType sprev)
    {
        if (!inLinkRange(a))
            return a;

        var z = a - LINK_MAP_RANGE[0];
        switch (CHAR_LINK_TYPE[z])
        {
            case Position.BEFORE:
                return (char)(LINK_MAP[z] + (int)sprev % 2);
            case Position.DUAL:
                return (char)(LINK_MAP[z] + (int)sprev);
            case Position.NONE:
                return LINK_MAP[z];
            case Position.CAUSING: // fall through
            default: return a;
        }
    }

    static char linkLamAlef(char a, ArType sprev)
    {
        if (!isAlefChar(a))
            return a;

        var z = a - LAMALEF_LINK_MAP_RANGE[0];
        return (char)(LAMALEF_LINK_MAP[z] + (int)sprev % 2);
    }

    /// <summary>
    /// Works out the offset from U+FE80 into UNLINK_MAP; anything outside the range comes back
    /// unchanged.
    /// </summary>
    static char unlinkChar(char a)
    {
        if (!inUnlinkRange(a))
            return a;

        var z = a - UNLINK_MAP_RANGE[0];
        return UNLINK_MAP[z];
    }

    static char unlinkLamAlef(char a)
    {
        if (!isLamAlefChar(a))
            return a;

        var z = a - LAMALEF_UNLINK_MAP_RANGE[0];
        return LAMALEF_UNLINK_MAP[z];
    }


    /// <summary>
    /// Each output character is written at index - removedChars, which never runs ahead of index,
    /// so unread input is not overwritten. last holds the form given to the previous
    /// non-transparent character and decides whether the current one joins backward.
    /// </summary>
    static int internalLinkText(ref StringBuilder buf)
    {
        ArType swa;
        ArType last = ArType.ISOLATED;
        var removedChars = 0;

        // for all chars
        for (var index = 0; index < buf.Length; ++index)
        {
            // get char at
            var c = buf[index];

            if (getCharLinkType(c) == Position.CAUSING)
            {          // we need previous letter
                buf[index - removedChars] = c;
                // A causing character makes the next letter take a final or medial form.
                last = ArType.MEDIAL;
                continue;
            }

            // skip transparent chars for lookahead
            var temp = index + 1;

            // The loop stops at the last character, so a trailing mark can still become the
            // lookahead target.
            while (temp < buf.Length - 1 && isTransparentChar(buf[temp]))
                temp++;

            // The current character joins backward only when the previous one took an initial or
            // medial form, that is, when it joined forward.
            swa = last == ArType.INITIAL || last == ArType.MEDIAL ? ArType.FINAL : ArType.ISOLATED;

            if (temp < buf.Length) // if possible
            {
                if (isLamChar(c) && isAlefChar(buf[temp]))
                {      // lookahead lam alef
                    // Lam, then any marks, then alef become one ligature, and the marks and the
                    // alef are dropped. For lam + mark + alef, temp is 2, removedChars grows by 2
                    // and the loop resumes after the alef. Because last gets a non-joining form,
                    // the next letter starts unjoined.
                    buf[index - removedChars] = linkLamAlef(buf[temp], swa);
                    last = swa;
                    removedChars += temp - index;
                    index = temp;
                    continue;
                }

                // ISOLATED | INITIAL gives INITIAL, and FINAL | INITIAL gives MEDIAL.
                if (isLinkableAfter(c) && isLinkableBefore(buf[temp]))
                    swa = swa | ArType.INITIAL;
            }

            // and store char
            buf[index - removedChars] = linkChar(c, swa);
            if (!isTransparentChar(c))
                last = swa;
        }

        // return number of removed chars
        return removedChars;
    }

    static string linkText(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;

        StringBuilder b = new StringBuilder(s);
        var removed = internalLinkText(ref b);
        // Drops the stale tail left by the in-place compaction; for lam + alef one character is
        // removed, which leaves only the ligature.
        b.Length -= removed;
        return b.ToString();
    }

    public static string process(string str)
    {
        if (string.IsNullOrEmpty(str)) return str;

        return linkText(str);
    }
};
