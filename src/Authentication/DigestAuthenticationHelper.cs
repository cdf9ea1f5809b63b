/*
 * Parses and formats HTTP Digest algorithm names, hashes text to lowercase hex, and turns an
 * authentication header into the name/value pairs of one Digest challenge. Decode splits the
 * header into challenges and passes each Digest one to SelectChallenge. SelectChallenge parses its
 * fields with DecodeFields, ranks its algorithm and keeps the strongest. ComputeHash maps a
 * DigestAlgorithm to a hash implementation, and Encrypt chains three ComputeHash calls into a
 * response value. Every member is static and keeps no state between calls.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace IonConfigTool.Authentication
{
    /// <summary>
    /// Invalid is ParseAlgorithm's default result for an unrecognized name; AlgorithmToString turns
    /// it into an empty string and ComputeHash hashes it with SHA-256.
    /// </summary>
    public enum DigestAlgorithm
    {
        Invalid = -1,
        MD5 = 0,
        SHA1 = 1,
        SHA256 = 2,
        SHA512 = 3,
        SHA512_256 = 4
    }


    public static class DigestAuthenticationHelper
    {
        /// <summary>
        /// A null, empty or whitespace name returns MD5 whatever defaultAlgorithm is; the fallback
        /// only applies to non-empty names that match no case below.
        /// </summary>
        public static DigestAlgorithm ParseAlgorithm(
            string
            algorithmString
            ,
            DigestAlgorithm
            defaultAlgorithm = DigestAlgorithm.Invalid
            )
        {
            if(string.IsNullOrWhiteSpace(algorithmString))
                return DigestAlgorithm.MD5;

            // Any "-SESS" is removed wherever it occurs, so "sha-256-sess" becomes "SHA-256" and
            // session variants map to their base algorithm.
            var algorithmId = algorithmString
                .Trim()
                .ToUpperInvariant()
                .Replace("-SESS", string.Empty);

            switch(algorithmId)
            {
                case "MD5":
                    return DigestAlgorithm.MD5;

                case "SHA":
                case "SHA-1":
                case "SHA1":
                    return DigestAlgorithm.SHA1;

                case "SHA-256":
                case "SHA256":
                    return DigestAlgorithm.SHA256;

                case "SHA-512":
                case "SHA512":
                    return DigestAlgorithm.SHA512;

                // Four spellings are accepted because the slash and hyphen forms of SHA-512/256
                // both appear in headers.
                case "SHA-512-256":
                case "SHA-512/256":
                case "SHA512-256":
                case "SHA512/256":
                    return DigestAlgorithm.SHA512_256;

                // Unrecognized names such as "SHA-384" fall through to the caller's default.
                default:
                    return defaultAlgorithm;
            }
        }


        /// <summary>
        /// Gives the hyphenated form written back into an Authorization header; each result parses
        /// back to the same value through ParseAlgorithm.
        /// </summary>
        public static string AlgorithmToString(
          DigestAlgorithm algorithm
          )
        {
            switch(algorithm)
            {
                case DigestAlgorithm.MD5:
                    return "MD5";

                case DigestAlgorithm.SHA1:
                    return "SHA-1";

                case DigestAlgorithm.SHA256:
                    return "SHA-256";

                case DigestAlgorithm.SHA512:
                    return "SHA-512";

                case DigestAlgorithm.SHA512_256:
                    return "SHA-512-256";

                // Invalid and undefined enum values give an empty string, which callers must not
                // treat as a usable name.
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Builds the response as H(H(user:realm:password):nonce:nc:cnonce:qop:H(method:uri)), or
        /// H(H(A1):nonce:H(A2)) without qop, each H being ComputeHash with the given algorithm. No
        /// session (-sess) rehash of A1 is done here.
        /// </summary>
        public static string Encrypt(
            string realm
            , string userName
            , string password
            , string method
            , string uri
            , string qop
            , string nonce
            , string nc
            , string cnonce
            , DigestAlgorithm algorithm
            )
        {
            string a1 = userName + ":" + realm + ":" + password;
            string a2 = method + ":" + uri;

            string hashA1 = ComputeHash(a1, algorithm);
            string hashA2 = ComputeHash(a2, algorithm);

            string digest;
            // Any non-null qop, even an empty one, selects the longer form with nc and cnonce.
            if(qop != null)
                digest = hashA1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + hashA2;
            else
                digest = hashA1 + ":" + nonce + ":" + hashA2;

            return ComputeHash(digest, algorithm);
        }


        /// <summary>
        /// Scans the header one character at a time, splitting segments at commas, CR or LF outside
        /// quotes. A segment that starts with a bare token followed by whitespace and then
        /// something other than '=' opens a new challenge named by that token. For example, in
        /// Basic realm="x", Digest realm="y", nonce="n" the tokens Basic and Digest open
        /// challenges, nonce="n" joins the Digest one, and only the Digest challenge is ranked.
        /// </summary>
        public static NameValueCollection Decode(
            string buffer
            )
        {
            // A header may hold several challenges (See RFC2617 Section 1.2).
            // Return the Digest challenge with the most supported algorithm.

            int challengeStart = -1,
                fieldStart = 0;

            bool isDigestChallenge = false,
                inQuotes = false;

            int bestStrength = -1;

            NameValueCollection bestChallenge = null;



            // The loop runs one past the end so the final segment is handled as if a break
            // followed it.
            for(int challengeEndIndex = 0; challengeEndIndex <= buffer.Length; challengeEndIndex++)
            {
                // Loop through the header

                if(challengeEndIndex != buffer.Length)
                {
                    char current = buffer[challengeEndIndex];

                    // A backslash inside quotes skips the next character, so an escaped quote does
                    // not flip inQuotes.
                    if(inQuotes && current == '\\' && challengeEndIndex + 1 < buffer.Length)
                    {
                        // The next character is being escaped out of the quoted string
                        challengeEndIndex++;
                        continue;
                    }
                    if(current == '\"')
                    {
                        // We have reached either the start or the end of quoted field content
                        inQuotes = !inQuotes;
                        continue;
                    }
                    // Commas, CR and LF are segment breaks only outside quotes, so a quoted
                    // qop="auth,auth-int" stays inside one segment.
                    bool isChallengeBreak = current == ',' || current == '\r' || current == '\n';

                    if(inQuotes || !isChallengeBreak)
                        continue; // Content being parsed; wait until a new term is started
                }
                // Parse the content between the end of the last term and the start of this one

                int fieldStartIndex = fieldStart;      // where the context of the attribute/value pair begins
                int equalsIndex;

                // Leading whitespace is skipped so the key is read from its first real character.
                while(fieldStartIndex < challengeEndIndex && char.IsWhiteSpace(buffer[fieldStartIndex]))
                    fieldStartIndex++;

                int keyEndIndex = fieldStartIndex;
                // Keys are letters, digits and hyphens only; the scan stops at the first other
                // character.
                while(keyEndIndex < challengeEndIndex
                    && (char.IsLetterOrDigit(buffer[keyEndIndex])
                        || (buffer[keyEndIndex] == '-')))
                    keyEndIndex++;

                // Find the '=' that comes after the key, if there is one
                equalsIndex = keyEndIndex;
                while(equalsIndex < challengeEndIndex && char.IsWhiteSpace(buffer[equalsIndex]))
                    equalsIndex++;

                // The test needs a non-empty token, at least one whitespace after it, and a
                // following character that is not '='. A bare token at the end of a segment, or
                // key=value, does not open a challenge.
                if(keyEndIndex > fieldStartIndex && keyEndIndex < equalsIndex && equalsIndex < challengeEndIndex && buffer[equalsIndex] != '=')
                {
                    // There is content between the last break and this one, but it is content without an attribute/value
                    // pair, so this must be a different digest challenge
                    if(challengeStart >= 0 && isDigestChallenge)
                        SelectChallenge(buffer.Substring(challengeStart, fieldStartIndex - challengeStart),
                                        ref bestChallenge,
                                        ref bestStrength);

                    // The new challenge's text starts at its scheme token and, for a Digest
                    // challenge, runs up to the next scheme token.
                    challengeStart = fieldStartIndex;

                    // Figure out what kind of HTTP challenge it is
                    string challenge = buffer.Substring(fieldStartIndex, keyEndIndex - fieldStartIndex);

                    // Only challenges whose scheme is "Digest", compared ignoring case, are passed
                    // to SelectChallenge later.
                    isDigestChallenge = string.Equals(challenge, "Digest", StringComparison.OrdinalIgnoreCase);
                }

                // The next segment starts just after the break character.
                fieldStart = challengeEndIndex + 1;
            }

            // When no scheme token was found, the whole buffer is parsed as one challenge;
            // DecodeFields returns null unless it starts with "Digest ".
            if(challengeStart < 0)
                return DecodeFields(buffer);

            // The last challenge has no later scheme token to close it, so it is ranked here.
            if(isDigestChallenge)
                SelectChallenge(buffer.Substring(challengeStart),
                                ref bestChallenge,
                                ref bestStrength);

            // Null when no Digest challenge parsed and had a recognized algorithm.
            return bestChallenge;
        }


        /// <summary>
        /// Ranks one challenge by algorithm (MD5 0, SHA-1 1, SHA-256 2, SHA-512-256 3, SHA-512 4)
        /// and replaces the best only on a strictly higher rank, so on a tie the earlier challenge
        /// wins.
        /// </summary>
        private static void SelectChallenge(string challenge, ref NameValueCollection bestChallenge, ref int bestStrength)
        {
            // The substring can end with the separator before the next scheme, for example "Digest
            // realm=\"y\", ", so whitespace and trailing commas are trimmed first.
            NameValueCollection challengeParameters = DecodeFields(challenge.Trim().TrimEnd(','));

            if(challengeParameters == null)
                return;

            string algorithm = challengeParameters["algorithm"];
            // A challenge without an algorithm field is ranked as MD5.
            if(string.IsNullOrEmpty(algorithm))
                algorithm = "MD5";

            algorithm = algorithm.Trim();
            if(algorithm.EndsWith("-sess", StringComparison.OrdinalIgnoreCase))
                algorithm = algorithm.Substring(0, algorithm.Length - "-sess".Length);

            var algorithmId = ParseAlgorithm(algorithm, DigestAlgorithm.Invalid);
            int strength;
            switch(algorithmId)
            {
                case DigestAlgorithm.MD5:
                    strength = 0;
                    break;

                case DigestAlgorithm.SHA1:
                    strength = 1;
                    break;

                case DigestAlgorithm.SHA256:
                    strength = 2;
                    break;

                case DigestAlgorithm.SHA512_256:
                    strength = 3;
                    break;

                case DigestAlgorithm.SHA512:
                    strength = 4;
                    break;

                // Challenges with unrecognized algorithms are ignored rather than ranked.
                default:
                    return;
            }

            if(strength > bestStrength)
            {
                bestChallenge = challengeParameters;
                bestStrength = strength;
            }
        }


        /// <summary>
        /// Parses the text after a leading "Digest " (any case) with a four-state machine. State 0
        /// waits for a key, 1 reads the key, 2 skips whitespace and '=', and 3 reads the value
        /// until a comma or whitespace outside quotes or the end. Any unexpected character returns
        /// null. For realm="a b", nonce=xyz this yields realm = a b and nonce = xyz.
        /// </summary>
        private static NameValueCollection DecodeFields(
            string buffer
            )
        {
            if(!buffer.StartsWith("Digest ", true, CultureInfo.InvariantCulture))
                return null;

            // Seven characters are the length of "Digest ".
            buffer = buffer.Remove(0, 7).
                Trim();

            // A NameValueCollection keeps every value added under a repeated key.
            NameValueCollection values = new NameValueCollection();

            int parserState = 0,
                stateChangeIndex = 0;

            bool foundQuotedString = false;
            string currentKey = string.Empty;

            int paramStartIndex = stateChangeIndex;
            for(int parserIndex = paramStartIndex; parserIndex < buffer.Length; parserIndex++)
            {
                char ch = buffer[parserIndex];
                // Inside quotes a backslash escapes the next character, so an escaped quote does not
                // end the value.
                if(foundQuotedString && ch == '\\' && parserIndex + 1 < buffer.Length - 1)
                {
                    parserIndex++;
                    continue;
                }
                // Must check the "quote-char" invariant first, because we can encounter quote chars in any parser state.
                if(ch == '"')
                    foundQuotedString = !foundQuotedString;

                // Quote toggling happens before this switch, so quote state is tracked in every
                // parser state.
                switch(parserState)
                {
                    case 0:
                        if(!char.IsWhiteSpace(ch))
                        {
                            // A key may begin only with a letter, digit or quote; anything else
                            // makes the whole challenge invalid.
                            if(!char.IsLetterOrDigit(ch) && ch != '"')
                                return null;
                            stateChangeIndex = parserIndex;
                            parserState++;
                        }
                        break;

                    case 1:
                        // A key ends at the first whitespace or '=', so "nonce =x" and "nonce=x"
                        // both read the key nonce.
                        if(char.IsWhiteSpace(ch) || (ch == '='))
                        {
                            if(stateChangeIndex == -1)
                                return null;
                            currentKey = buffer.Substring(stateChangeIndex, parserIndex - stateChangeIndex);
                            stateChangeIndex = -1;
                            parserState++;
                        }
                        else if(!char.IsLetterOrDigit(ch) && ch != '"')
                        {
                            return null;
                        }
                        break;

                    case 2:
                        // The value starts at its first character that is neither whitespace nor
                        // '=', which may be an opening quote.
                        if(!char.IsWhiteSpace(ch) && (ch != '='))
                        {
                            stateChangeIndex = parserIndex;
                            parserState++;
                        }
                        break;

                    default:
                        break;
                }
                // Value ends are only looked for outside quotes, so spaces and commas inside a
                // quoted value are kept.
                if(parserState == 3 && !foundQuotedString)
                {
                    // Note that these are independent if blocks to cover the case when ch is ','
                    if(ch == ',' || char.IsWhiteSpace(ch) || parserIndex == buffer.Length - 1)
                    {
                        if(stateChangeIndex == -1)
                            return null;
                        int index = parserIndex;
                        // For a quoted value the start moves past the opening quote and the end
                        // moves back over the closing one.
                        if(buffer[stateChangeIndex] == '"')
                        {
                            stateChangeIndex++;
                            index--;
                        }
                        // At the last character the end bound moves one past it. For nonce="ab"
                        // ending the buffer at index 9, index starts at 9, drops to 8 for the
                        // quote, then returns to 9, giving Substring(7, 2) = ab.
                        if(parserIndex == buffer.Length - 1 ||
                            (parserIndex == buffer.Length - 2 && buffer[buffer.Length - 1] == '"'))
                            index++;

                        // Keys are lowercased so lookups like ["nonce"] match any case, and escaped
                        // characters are unescaped. A repeated key is added again, and the indexer
                        // then returns both values joined by a comma.
                        values.Add(currentKey.ToLower(), Regex.Replace(buffer.Substring(stateChangeIndex, index - stateChangeIndex), @"\\(.)", "$1"));
                        // The key and value markers are reset so the next pair is read from state
                        // 0.
                        currentKey = string.Empty;
                        stateChangeIndex = -1;
                        parserState = 0;
                    }
                }
            }
            // Returns null rather than an empty collection when no pair was read.
            return (values.Count > 0) ? values : null;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text and writes two lowercase hex digits per byte, so MD5
        /// gives 32 characters and SHA-256 or SHA-512/256 gives 64.
        /// </summary>
        public static string ComputeHash(
         string
         toBeHashed
     , DigestAlgorithm
         algorithm
     )
        {
            HashAlgorithm hashAlgorithm;
            switch(algorithm)
            {
                case DigestAlgorithm.MD5:
                    hashAlgorithm = MD5.Create();
                    break;

                case DigestAlgorithm.SHA1:
                    hashAlgorithm = SHA1.Create();
                    break;

                case DigestAlgorithm.SHA256:
                    hashAlgorithm = SHA256.Create();
                    break;

                case DigestAlgorithm.SHA512:
                    hashAlgorithm = SHA512.Create();
                    break;

                case DigestAlgorithm.SHA512_256:
                    hashAlgorithm = new Sha512_256();
                    break;

                // Invalid and undefined values hash with SHA-256.
                default:
                    hashAlgorithm = SHA256.Create();
                    break;
            }
            // The using block disposes whichever hash object the switch created, including the
            // custom one.
            using(hashAlgorithm)
            {
                byte[] hash = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(toBeHashed));

                StringBuilder result = new StringBuilder();

                foreach(var item in hash)
                {
                    // "x2" pads each byte to two digits, so 0x0a becomes "0a" and not "a".
                    result.Append(item.ToString("x2"));
                }

                return result.ToString();
            }
        }


        /// <summary>
        /// Shorthand for ComputeHash with MD5.
        /// </summary>
        public static string GetMD5HashBinHex2(string toBeHashed)
        {
            return ComputeHash(toBeHashed, DigestAlgorithm.MD5);
        }
    }
}
