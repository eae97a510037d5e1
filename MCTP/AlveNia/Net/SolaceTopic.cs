/*
 * Parses a slash-separated topic string into a doubly linked chain of level elements, and compares
 * two chains with wildcard rules. The constructor stores the raw text and calls Analyze, which
 * sets Head, Tail and every Parent/Child link. IsMatch then walks both chains from Head through
 * IncludeCheck. Equality, hashing and both string conversions use only the stored original text.
 */
using System;

namespace AlveNia.Net
{
    public class SolaceTopic
    {
        /// <summary>
        /// One level of a topic, linked to the levels before and after it in the same topic.
        /// </summary>
        public class SolaceTopicElement
        {
            public SolaceTopicElement Parent { get; set; }
            public SolaceTopicElement Child { get; set; }

            public SolaceTopic Master { get; set; }

            /// <summary>
            /// A "*" level is compared as equal to any single level name on the other side.
            /// </summary>
            public bool IsUniversal { get { return this.Name == "*"; } }
            /// <summary>
            /// A "&gt;" level makes IncludeCheck succeed at once, whatever levels follow on either
            /// side.
            /// </summary>
            public bool IsIncludeAfter { get { return this.Name == ">"; } }

            public string Name { get; set; }
            public SolaceTopicElement(SolaceTopic master, string name, SolaceTopicElement parent, SolaceTopicElement child)
            {
                this.Master = master;
                this.Parent = parent;
                this.Child = child;
                this.Name = name;
            }
        }
    
    
        public SolaceTopicElement Head { get; private set; }
        public SolaceTopicElement Tail { get; private set; }
        public string OriginalTopicString { get; private set; }


        public override string ToString() { return OriginalTopicString; }

        public SolaceTopic(string topicString)
        {
            this.OriginalTopicString = topicString;
            Analyze(null, topicString);
        }

        /// <summary>
        /// Recursively peels off the first level. For "a/b/c" it creates a (Head), then b, then c
        /// (Tail), and links a to b and b to c. Text with no slash, including an empty string,
        /// yields one element that is both Head and Tail.
        /// </summary>
        private void Analyze(SolaceTopicElement parent, string str)
        {
            string[] arr = str.Split('/');
            if (arr.Length > 1)
            {
                SolaceTopicElement t = new SolaceTopicElement(this, arr[0], parent, null);
                if (parent == null)
                    this.Head = t;
                // Recurses on the text after the first slash; this level's link from its parent is
                // set only after the rest of the chain is built.
                Analyze(t, str.Substring(str.IndexOf('/') + 1));
                if (parent != null)
                    parent.Child = t;
            }
            else
            {
                SolaceTopicElement t = new SolaceTopicElement(this, arr[0], parent, null);
                if (parent == null)
                    this.Head = t;
                else
                    parent.Child = t;
                this.Tail = t;
            }
        }

        private bool IncludeCheck(SolaceTopicElement L, SolaceTopicElement R)
        {
            if (L.Name == R.Name)
            {
                if (L.Child != null && R.Child != null)
                    return IncludeCheck(L.Child, R.Child);
                else if (L.Child == null && R.Child == null)
                    return true;
                else
                    return false;
            }
            else if (L.IsUniversal || R.IsUniversal)
            {
                if (L.Child != null && R.Child != null)
                    return IncludeCheck(L.Child, R.Child);
                else if (L.Child == null && R.Child == null)
                    return true;
                else
                    return false;
            }
            else if (L.IsIncludeAfter || R.IsIncludeAfter)
            {
                return true;
            }
            else
                return false;
        }

        public ETopicMatchType IsMatch(SolaceTopic target)
        {
            // Identical text returns FullyMatched without walking the chains; any other successful
            // walk reports Include.
            if (this.OriginalTopicString == target.OriginalTopicString)
                return ETopicMatchType.FullyMatched;
            else
            {
                if (IncludeCheck(this.Head, target.Head) == false)
                    return ETopicMatchType.NoMatch;
                else
                    return ETopicMatchType.Include;
            }
        }

        public static implicit operator SolaceTopic(string str)
        {
            return new SolaceTopic(str);
        }
        public static implicit operator string(SolaceTopic topic)
        {
            return topic.OriginalTopicString;
        }
        
        public static bool operator ==(SolaceTopic left, string right)
        {
            // The cast forces a reference check for null instead of calling this operator again.
            if ((object)left == null)
            {
                return (right == null) ? true : false;
            }
            return (left.OriginalTopicString == right) ? true : false;
        }
        public static bool operator !=(SolaceTopic left, string right)
        {
            // Defined as the negation of ==, so null handling is the same.
            return (left == right) ? false : true;
        }

        public override bool Equals(object obj)
        {
            SolaceTopic topic = obj as SolaceTopic;
            // Anything that is neither a topic nor a string is never equal.
            if ((object)topic == null)
            {
                string str = obj as string;
                if (str == null)
                    return false;
                else
                {
                    return (this == str);
                }
            }
            else
            {
                return (this == (string)topic);
            }
        }
        /// <summary>
        /// Hashes the same text that Equals compares, so equal topics get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.OriginalTopicString.GetHashCode();
        }
    }
}
