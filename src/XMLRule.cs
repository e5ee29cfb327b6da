/*
 * Holds the regular-expression rules used by the validators and the conversion between the five
 * predefined XML entity references and their characters. Each internal Check...Fail method returns
 * true when its input breaks a rule. Most of them report that a forbidden pattern matched, while
 * the id check inverts a match of an allowed pattern. The public methods escape text before it is
 * written and unescape it after it is read.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZwXMLWin
{
    public static class Rules
    {
        private static readonly List<string> m_entityreference = new List<string> { "&lt;", "&gt;", "&amp;", "&apos;", "&quot;" };        
        /// <summary>
        /// Matches a name that starts with 'xml' in any case, starts with anything other than a
        /// letter or underscore, or contains punctuation, a symbol or whitespace other than '-',
        /// '_' and '.'. For example 'a.b' passes, while 'a b', '9a', 'ns:a' and 'XmlA' fail.
        /// </summary>
        private static readonly String symblerule = @"^xml|^[^a-zA-Z_]|.*[\p{P}\p{S}\s-[-_.]]";
        /// <summary>
        /// Allows a single digit, or a multi-digit number with no leading zero: '0' and '42' match,
        /// '007' does not.
        /// </summary>
        private static readonly String idrule = @"^[0-9]$|^[1-9]\d*\d$";
        /// <summary>
        /// Matches any '/', '&lt;', '"' or '&gt;' anywhere in the string; used for element names
        /// and attribute values.
        /// </summary>
        private static readonly String attsrule = @"[/<"">]";
        /// <summary>
        /// Matches only '&lt;', so a value such as 'a &gt; b' passes this rule.
        /// </summary>
        private static readonly String valuerule = @"[<]";
        /// <summary>
        /// Matches '&lt;' or '"' anywhere in a namespace value.
        /// </summary>
        private static readonly String namespacevaluerule = @"[<""]";

        private static readonly Regex SymbleRule = new Regex(symblerule, RegexOptions.IgnoreCase);
        private static readonly Regex IdRule = new Regex(idrule);
        private static readonly Regex AttsRule = new Regex(attsrule);
        private static readonly Regex ValueRule = new Regex(valuerule);
        private static readonly Regex NamespaceValueRule = new Regex(namespacevaluerule);
       
        private static bool CheckSymbleRule(string s)
        {
            return SymbleRule.Match(s).Success;
        }

        private static bool CheckIdRule(string s)
        {
            return IdRule.Match(s).Success;
        }

        private static bool CheckAttributeRule(string s)
        {
            return AttsRule.Match(s).Success;
        }

        private static bool CheckValueRule(string s)
        {
            return ValueRule.Match(s).Success;
        }

        private static bool CheckNamespaceValueRule(string s)
        {
            return NamespaceValueRule.Match(s).Success;
        }
        #region method - internal
        internal static bool CheckClassNameRuleFail(string classname)
        {
            return CheckSymbleRule(classname);
        }

        /// <summary>
        /// Names are checked with the attribute-value pattern rather than the symbol rule, so only
        /// '/', '&lt;', '"' and '&gt;' are forbidden.
        /// </summary>
        internal static bool CheckNameRuleFail(string name)
        {
            return CheckAttributeRule(name);
        }

        internal static bool CheckNamespaceSymbleRuleFail(string namespacesymble)
        {
            return CheckSymbleRule(namespacesymble);
        }

        internal static bool CheckNamespaceValueRuleFail(string namespacevalue)
        {
            return CheckNamespaceValueRule(namespacevalue);
        }

        /// <summary>
        /// Inverted because the id pattern describes what is allowed rather than what is forbidden.
        /// </summary>
        internal static bool CheckIdRuleFail(string id)
        {
            return !CheckIdRule(id);
        }

        internal static bool CheckAttributeSymbleRuleFail(string attributesymble)
        {
            return CheckSymbleRule(attributesymble);
        }

        internal static bool CheckAttributeValueRuleFail(string attributevalue)
        {
            return CheckAttributeRule(attributevalue);
        }

        internal static bool CheckValueRuleFail(string value)
        {
            return CheckValueRule(value);
        }

        /// <summary>
        /// Needs an exact, case-sensitive match of a whole reference, including its '&amp;' and
        /// ';'.
        /// </summary>
        internal static bool IsEntityRef(string s)
        {
            return m_entityreference.Contains(s);
        }
        #endregion

        #region method - public
        public static String PunctuatonToEntityRef(String s)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(s))
                return s;
              
            // '&' is replaced first, so the ampersands added by the later replacements are not
            // escaped again: 'a<b' becomes 'a&lt;b', not 'a&amp;lt;b'.
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
        }

        public static String EntityRefToPunctuaton(String s)
        {
            if (string.IsNullOrEmpty(s))
                return s;            
            // '&amp;' is decoded last, so the text '&amp;lt;' comes out as '&lt;' rather than '<'.
            return s.Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
        }
        #endregion
    }
}
