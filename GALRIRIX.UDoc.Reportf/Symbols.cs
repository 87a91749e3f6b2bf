/*
 * Names the single characters that mark up templates: '#' around parameters, square brackets
 * around tables, '$' before a function and parentheses around its arguments, plus braces,
 * backslash, quote and line breaks.
 */
using System;

namespace GALRIRIX.UDoc.Reportf
{

    public class Symbols
    {
        public const Char TableStart = '[';
        public const Char TableEnd = ']';
        public const Char ParamStart = '#';
        public const Char ParamEnd = '#';
        public const Char Space = ' ';
        public const Char CR = '\r';
        public const Char LF = '\n';
        public const Char CBStart = '{';
        public const Char CBEnd = '}';
        public const Char Screen = '\\';
        public const Char OneQuote = '\'';
        public const Char Function = '$';
        public const Char LBRACE = '(';
        public const Char RBRACE = ')';
    }
}
