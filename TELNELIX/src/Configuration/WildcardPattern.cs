/*
 * Turns a user pattern into an anchored, case-insensitive regex and collects errors along the way.
 * Text outside braces is literal. Each unescaped {...} subpattern holds alternatives split by |,
 * where % becomes .*, _ becomes . and [...] passes through as a character class, and a backslash
 * escapes these symbols. Null or empty patterns match anything. ValidateAndCompile must run
 * exactly once before CompiledPattern or Errors are read, and SetInvalidLiteralsInPattern must
 * come before it for forbidden-character checks to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELNELIX.Configuration
{
    public class WildcardPattern
    {
        private readonly string _sourcePattern;

        private HashSet<Char> _invalidLiteralsInPattern;

        public Regex CompiledPattern
        {
            get
            {
                if (!_compilationComplete)
                {
                    throw new InvalidOperationException("Compilation hasn't been done yet");
                }

                return _compiledPattern;
            }
        }

        public List<string> Errors
        {
            get
            {
                if (!_compilationComplete)
                {
                    throw new InvalidOperationException("Compilation hasn't been done yet");
                }

                return _errors;
            }
        }

        private readonly List<string> _errors = new List<string>();

        private readonly HashSet<char> _invalidLiteralsDetected = new HashSet<char>();

        /// <summary>
        /// The first argument tells whether any subpattern exists; the second lists the distinct
        /// forbidden characters found.
        /// </summary>
        private Func<bool, string, string> _invalidLiteralsErrorFormatter = (hasWildcards, invalidLiterals) => $"{(hasWildcards ? "Reikšmės šablone" : "Reikšmėje")} yra šie {(hasWildcards ? "reikšmėje " : string.Empty)}draudžiami simboliai: {invalidLiterals}";

        private readonly bool _matchesAnything;

        public bool MatchesAnything => _matchesAnything;

        private Regex _compiledPattern;

        private bool _compilationComplete;

        private bool _hasWildcards;

        public bool HasWildcards => _hasWildcards;

        public string SourcePattern => _sourcePattern;

        /// <summary>
        /// Non-greedy, so the first unescaped } closes a subpattern and braces do not nest. Group 2
        /// is the inside.
        /// </summary>
        private static readonly Regex _subpatternEx = new Regex(@"((?<!\\){)(.*?)((?<!\\)})");

        private static readonly Regex _orOperatorEx = new Regex(@"(?<!\\)\|");

        /// <summary>
        /// Group 1 is %, group 2 is _, group 3 is a whole [...] and group 4 its contents; none of
        /// them may follow a backslash.
        /// </summary>
        private static readonly Regex _wildcardsEx = new Regex(@"((?<!\\)%)|((?<!\\)_)|((?<!\\)\[(.*?)(?<!\\)\])");

        /// <summary>
        /// Matches a backslash before a special symbol so that the symbol can be kept as plain
        /// text.
        /// </summary>
        private static readonly Regex _escapedCharEx = new Regex(@"\\([%_\[\]|{}])");

        /// <summary>
        /// Inside a character group these keep their regex meaning, so they are never reported as
        /// forbidden.
        /// </summary>
        private static readonly HashSet<char> _literalsAlwaysValidInCharacterGroup = new HashSet<char>() { '^', '-' };

        public WildcardPattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                _matchesAnything = true;

                return;
            }

            _sourcePattern = pattern;
            
        }

        public WildcardPattern()
        {
            _matchesAnything = true;
        }

        public void SetInvalidLiteralsInPattern(HashSet<Char> invalidLiteralsInPattern, Func<bool, string, string> invalidLiteralsErrorFormatter)
        {
            _invalidLiteralsInPattern = invalidLiteralsInPattern;

            // Null keeps the current formatter.
            if(invalidLiteralsErrorFormatter != null)
                _invalidLiteralsErrorFormatter = invalidLiteralsErrorFormatter;
        }

        public bool IsMatch(string input)
        {
            // Match-anything patterns skip the regex, so they work even before compiling.
            return _matchesAnything || CompiledPattern.IsMatch(input);
        }

        public void ValidateAndCompile()
        {
            if (_compilationComplete)
            {
                throw new InvalidOperationException("Compilation was already done");
            }

            if (!_matchesAnything)
            {
                var matches = _subpatternEx.Matches(_sourcePattern).OfType<Match>().ToList();

                // Example: "AB{C%}" gives the escaped literal AB plus C.* from the subpattern, so
                // the regex is ^ABC.*$.
                string compiled = CompileMatches(_sourcePattern, matches, (subpatternMatch) => {

                        var subpattern = GetGroup(subpatternMatch, 2);

                        return ValidateAndCompileSubpattern(subpattern, _errors); } );

                // Set whenever braces were found, even if a subpattern failed.
                _hasWildcards = matches.Any();

                if (_invalidLiteralsDetected.Any())
                {
                    _errors.Add(_invalidLiteralsErrorFormatter(_hasWildcards, new string(_invalidLiteralsDetected.ToArray())));
                }

                // A failed subpattern leaves compiled null, so no regex is built and Errors holds
                // the reasons.
                if (compiled != null)
                {
                    _compiledPattern = new Regex($"^{compiled}$", RegexOptions.IgnoreCase);
                }
            }

            // Marked complete even when there are errors, so Errors becomes readable and a second
            // call throws.
            _compilationComplete = true;
        }

        private string ValidateAndCompileSubpattern(string subpattern, List<string> subpatternErrors)
        {
            var valid = true;

            var lstAlternatives = GetAlternativePatterns(subpattern);

            var alternativePatterns = new List<string>();

            foreach (var alt in lstAlternatives)
            {
                var altMatches = _wildcardsEx.Matches(alt).OfType<Match>().ToList();

                // A lone alternative with no wildcard is an error, for example "{abc}". When there
                // are several alternatives, a plain one is compiled as escaped text.
                if (!altMatches.Any() && lstAlternatives.Count == 1)
                {
                    subpatternErrors.Add($"Reikšmės šablonas \"{alt}\" neatitinka reikšmės šablono taisyklių");

                    valid = false;

                    continue;
                }

                string altCompiled = CompileMatches(alt, altMatches, (altMatch) => {
                    // Group 4 is empty unless the match is a character group; its contents are
                    // checked for forbidden characters, except ^ and -.
                    ValidateLiteral(GetGroup(altMatch, 4), _literalsAlwaysValidInCharacterGroup); //tikrinti palikus []

                    // Only one of groups 1 to 3 captures per match and the others add nothing, so
                    // % yields .*, _ yields . and [a-c] is copied as is.
                    return $"{GetGroupReplaced(altMatch, 1, ".*")}{GetGroupReplaced(altMatch, 2, ".")}{GetGroup(altMatch, 3)}"; 
                    });                

                try
                {
                    // Built only to test the alternative; a malformed character group such as
                    // [z-a] throws ArgumentException and becomes an error.
                    new Regex(altCompiled);                   

                    alternativePatterns.Add(altCompiled);

                } catch (ArgumentException e)
                {
                    subpatternErrors.Add($"Reikšmės šablonas \"{alt}\" neatitinka reikšmės šablono taisyklių ({e.Message})");

                    valid = false;
                }
                
            }

            if (!valid) { return null; }

            // Alternatives are joined with |, so "C%|D_" gives C.*|D.
            return string.Join("|", alternativePatterns);
        }

        /// <summary>
        /// Interleaves escaped literal segments with compiled matches. A failing match does not
        /// stop the rest from being processed, so every literal is still checked, but the result is
        /// then null.
        /// </summary>
        private string CompileMatches(string input, List<Match> matches, Func<Match, string> matchCompiler)
        {
            if (!matches.Any())
            {
                return ValidateAndEscapeLiteral(input);
            }

            bool valid = true;

            // Starts null; appending to a null string acts like appending to an empty one.
            string compiled = null;

            var curCharPos = 0;

            foreach (Match match in matches)
            {
                if (match.Index > curCharPos)
                {
                    var literalLength = match.Index - curCharPos;
                    var literalSegment = input.Substring(curCharPos, literalLength);
                    compiled += ValidateAndEscapeLiteral(literalSegment);
                }

                var matchCompiled = matchCompiler(match);

                if(matchCompiled == null)                
                    valid = false;
                else
                    compiled += matchCompiled;

                curCharPos = match.Index + match.Length;
            }

            var lastMatch = matches.Last();
            compiled += ValidateAndEscapeLiteral(input.Substring(lastMatch.Index + lastMatch.Length));

            if (!valid) { return null; }

            return compiled;

        }

        private string ValidateAndEscapeLiteral(string literal)
        {
            // An escaped wildcard character stands for itself, so its backslash is dropped.
            literal = _escapedCharEx.Replace(literal, "$1");
            // Checked after unescaping, so an escaped symbol is tested as the character itself.
            ValidateLiteral(literal);
            return Regex.Escape(literal);
        }

        private void ValidateLiteral(string literal, HashSet<char> exceptSymbols = null)
        {
            if (_invalidLiteralsInPattern != null)
            {
                // Each distinct forbidden character is recorded once in the set shared by the
                // whole pattern.
                foreach (var invalidLiteral in literal.Where(c => (exceptSymbols == null || !exceptSymbols.Contains(c)) && _invalidLiteralsInPattern.Contains(c)))
                {
                    _invalidLiteralsDetected.Add(invalidLiteral);
                }
            }
        }

        /// <summary>
        /// Splits on unescaped | and keeps empty pieces: "a|b|" gives a, b and an empty
        /// alternative.
        /// </summary>
        private static List<string> GetAlternativePatterns(string subpattern)
        {
            List<string> alts = new List<string>();

            var matches = _orOperatorEx.Matches(subpattern).OfType<Match>().ToList();

            if (!matches.Any())
            {
                alts.Add(subpattern);

            }
            else
            {
                for (int i = 0; i < matches.Count; i++)
                {
                    var m = matches[i];
                    var mPrev = i == 0 ? null : matches[i - 1];

                    // For the first separator mPrev is null, so the sum is null and the start
                    // falls back to 0.
                    var prevMCharEndPos = mPrev?.Index + mPrev?.Length ?? 0;

                    alts.Add(subpattern.Substring(prevMCharEndPos, m.Index - prevMCharEndPos));

                }

                var lastMatch = matches.Last();
                alts.Add(subpattern.Substring(lastMatch.Index + lastMatch.Length));
            }

            return alts;
        }

        private static String GetGroupReplaced(Match match, int igroup, string replacement)
        {
            // Emits the replacement once per capture, so an uncaptured group gives an empty
            // string.
            return String.Concat(match.Groups[igroup].Captures.OfType<Capture>().Select(c => replacement));
        }

        private static String GetGroup(Match match, int igroup)
        {
            return String.Concat(match.Groups[igroup].Captures.OfType<Capture>().Select(c => c.Value));
        }
    }
}
