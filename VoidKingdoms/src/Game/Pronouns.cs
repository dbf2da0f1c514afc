using System;
using System.Collections.Generic;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Defines string formatting methods to create pronouns that sync with a character's sex.
    /// <br></br>
    /// Uses a simple string output replace: %p is replaced by the singular possessive pronoun.
    /// <br>For example: "Did you see %p car?" && Person is Male, it outputs "Did you see his car?" </br>
    /// <br>Can also append S to the end of the string to capitalize the output: %S</br>
    /// <br>Implementing <see cref="IExpressSex"/> onto an object will allow for calling methods on the <see langword="string"/> type.</br>
    /// <br>Example call of FormatPronouns: <c>"This is %p".FormatPronouns(object.Sex)</c></br>
    /// </summary>
    public static class Pronouns
    {
        /// <summary>
        /// Only the first letter is raised, e.g. "himself" becomes "Himself"; empty words pass
        /// through.
        /// </summary>
        private static string Output(string word, bool capitalized) => capitalized && word.Length > 0
        ? char.ToUpper(word[0]) + word.Substring(1, word.Length - 1)
        : word;

        /// <summary>
        /// Lowercase and capital codes are separate keys, so "%s" never matches inside "%S".
        /// </summary>
        private static readonly Dictionary<string, Func<Sex?, Sex?, string>> pronounFunctions = new Dictionary<string, Func<Sex?, Sex?, string>>()
        {
            //3rd person singular
            /// <summary><c>"%s"</c></summary>
            { "%s", (s, o) => Get3rdPersonSingularSubject(s, capitalized: false) },
            /// <summary><c>"%o"</c></summary>
            { "%o", (s, o) => Get3rdPersonSingularObject(o, capitalized: false) },
            /// <summary><c>"%p"</c></summary>
            { "%p", (s, o) => Get3rdPersonSingularPossessive(s, capitalized: false) },
            /// <summary><c>"%r"</c></summary>
            { "%r", (s, o) => Get3rdPersonSingularReflexive(s, capitalized: false) },

            /// <summary><c>"%S"</c></summary>
            { "%S", (s, o) => Get3rdPersonSingularSubject(s, capitalized: true) },
            /// <summary><c>"%O"</c></summary>
            { "%O", (s, o) => Get3rdPersonSingularObject(o, capitalized: true) },
            /// <summary><c>"%P"</c></summary>
            { "%P", (s, o) => Get3rdPersonSingularPossessive(s, capitalized: true) },
            /// <summary><c>"%R"</c></summary>
            { "%R", (s, o) => Get3rdPersonSingularReflexive(s, capitalized: true) },
        };

        /// <summary>
        /// Formats the passed in string with pronoun formatting.
        /// <br></br>
        /// `%s` for subject (he, she, it) and `%o` for object (him, her, it) with s and o signifying a
        /// Sex for the referring entity and referent respectively.
        /// <br></br>
        /// Please use capitalized %[S|O] if pronoun is to be first word in the sentence.
        /// </summary>
        /// <param name="inputStr">The string to format.</param>
        /// <param name="subjectSex">The sex of the referring entity.</param>
        /// <param name="objectSex">The sex of the referent.</param>
        /// <returns>The formatted string.</returns>
        public static string FormatPronouns(this string inputStr, Sex? subjectSex = null, Sex? objectSex = null)
        {
            // Replacement runs key by key in dictionary order; a pronoun output never contains
            // "%", so later keys cannot match earlier results.
            foreach ((string key, var func) in pronounFunctions)
            {
                // Note %o and %O use the object sex while the others use the subject sex.
                if (inputStr.Contains(key))
                    inputStr = inputStr.Replace(key, func(subjectSex, objectSex));
            }
            return inputStr;
        }

        /// <summary>
        /// Forwards each side's Sex; a null side gives the neutral pronoun.
        /// </summary>
        public static string FormatPronouns(this string inputStr, IExpressSex? subjectSex = null, IExpressSex? objectSex = null)
        {
            return FormatPronouns(inputStr, subjectSex?.Sex, objectSex?.Sex);
        }

        /// <summary>
        /// Gets the correct subject of a third person singular sentence pronoun based off of the specified sex.
        /// </summary>
        /// <param name="sex">The sex to obtain the correct pronoun for (for instance, a capitalized version if grammatically necessary).</param>
        /// <param name="capitalized">Whether the pronoun should be capitalized.</param>
        /// <returns>The sex enum's corresponding 3rd-person singular subject's pronoun, or "it" if the <paramref name="sex"/> is <see langword="null"/>.</returns>
        public static string Get3rdPersonSingularSubject(this Sex? sex, bool capitalized = false)
        {
            // Any value other than Male or Female, including null, gives the neutral form.
            string word = sex switch
            {
                Sex.Male => "he",
                Sex.Female => "she",
                _ => "it"
            };
            return Output(word, capitalized);
        }

        /// <summary>
        /// Gets the correct subject of a third person singular sentence pronoun based off of the specified sex.
        /// </summary>
        /// <param name="sex">The sex to obtain the correct pronoun for (for instance, a capitalized version if grammatically necessary).</param>
        /// <param name="capitalized">Whether the pronoun should be capitalized.</param>
        /// <returns>The sex enum's corresponding 3rd-person singular subject's pronoun, or "it" if the <paramref name="sex"/> is <see langword="null"/>.</returns>
        public static string Get3rdPersonSingularSubject(this IExpressSex? sex, bool capitalized = false)
        {
            return Get3rdPersonSingularSubject(sex?.Sex, capitalized);
        }

        /// <summary>
        /// Gets the correct object of a third person singular sentence pronoun based off of the specified sex.
        /// </summary>
        /// <param name="sex">The sex to obtain the correct pronoun for (for instance, a capitalized version if grammatically necessary).</param>
        /// <param name="capitalized">Whether the pronoun should be capitalized.</param>
        /// <returns>The sex enum's corresponding 3rd-person singular object's pronoun, or "it" if the <paramref name="sex"/> is <see langword="null"/>.</returns>
        public static string Get3rdPersonSingularObject(this Sex? sex, bool capitalized = false)
        {
            string word = sex switch
            {
                Sex.Male => "him",
                Sex.Female => "her",
                _ => "it"
            };
            return Output(word, capitalized);
        }

        /// <summary>
        /// Gets the correct object of a third person singular sentence pronoun based off of the specified sex.
        /// </summary>
        /// <param name="sex">The sex to obtain the correct pronoun for (for instance, a capitalized version if grammatically necessary).</param>
        /// <param name="capitalized">Whether the pronoun should be capitalized.</param>
        /// <returns>The sex enum's corresponding 3rd-person singular object's pronoun, or "it" if the <paramref name="sex"/> is <see langword="null"/>.</returns>
        public static string Get3rdPersonSingularObject(this IExpressSex? sex, bool capitalized = false)
        {
            return Get3rdPersonSingularObject(sex?.Sex, capitalized);
        }

        /// <summary>
        /// Gets the correct possessive pronoun of a third person singular sentence pronoun based off of the specified sex.
        /// </summary>
        /// <param name="sex">The sex to obtain the correct pronoun for (for instance, a capitalized version if grammatically necessary).</param>
        /// <param name="capitalized">Whether the pronoun should be capitalized.</param>
        /// <returns>The sex enum's corresponding 3rd-person singular possessive pronoun, or "its" if the <paramref name="sex"/> is <see langword="null"/>.</returns>
        public static string Get3rdPersonSingularPossessive(this Sex? sex, bool capitalized = false)
        {
            string word = sex switch
            {
                Sex.Male => "his",
                Sex.Female => "her",
                _ => "its"
            };
            return Output(word, capitalized);
        }

        /// <summary>
        /// Gets the correct possessive pronoun of a third person singular sentence pronoun based off of the specified sex.
        /// </summary>
        /// <param name="sex">The sex to obtain the correct pronoun for (for instance, a capitalized version if grammatically necessary).</param>
        /// <param name="capitalized">Whether the pronoun should be capitalized.</param>
        /// <returns>The sex enum's corresponding 3rd-person singular possessive pronoun, or "its" if the <paramref name="sex"/> is <see langword="null"/>.</returns>
        public static string Get3rdPersonSingularPossessive(this IExpressSex? sex, bool capitalized = false)
        {
            return Get3rdPersonSingularPossessive(sex?.Sex, capitalized);
        }

        /// <summary>
        /// Gets the correct reflexive pronoun of a third person singular sentence pronoun based off of the specified sex.
        /// </summary>
        /// <param name="sex">The sex to obtain the correct pronoun for (for instance, a capitalized version if grammatically necessary).</param>
        /// <param name="capitalized">Whether the pronoun should be capitalized.</param>
        /// <returns>The sex enum's corresponding 3rd-person singular reflexive pronoun, or "itself" if the <paramref name="sex"/> is <see langword="null"/>.</returns>
        public static string Get3rdPersonSingularReflexive(this Sex? sex, bool capitalized = false)
        {
            string word = sex switch
            {
                Sex.Male => "himself",
                Sex.Female => "herself",
                _ => "itself"
            };
            return Output(word, capitalized);
        }

        /// <summary>
        /// Gets the correct reflexive pronoun of a third person singular sentence pronoun based off of the specified sex.
        /// </summary>
        /// <param name="sex">The sex to obtain the correct pronoun for (for instance, a capitalized version if grammatically necessary).</param>
        /// <param name="capitalized">Whether the pronoun should be capitalized.</param>
        /// <returns>The sex enum's corresponding 3rd-person singular reflexive pronoun, or "itself" if the <paramref name="sex"/> is <see langword="null"/>.</returns>
        public static string Get3rdPersonSingularReflexive(this IExpressSex? sex, bool capitalized = false)
        {
            return Get3rdPersonSingularReflexive(sex?.Sex, capitalized);
        }
    }
}
