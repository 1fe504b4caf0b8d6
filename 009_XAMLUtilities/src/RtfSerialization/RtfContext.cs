/*
 * Holds the state carried through one save: the document being written, a stack of writers and a
 * stack of scopes. The writer on top of the stack receives all output. Callers push a writer to
 * capture output into a buffer and must pop it afterwards. The one-argument constructor writes
 * into a StringWriter, so Output.ToString() returns the text written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace XAMLUtilities.RtfSerialization
{
    public class RtfContext
    {
        public RtfContext(RtfDocument document) : this(document, new StringWriter())
        {
        }

        public RtfContext(RtfDocument document, TextWriter output)
        {
            Document = document;

            OutputStack = new Stack<TextWriter>();
            OutputStack.Push(output);

            Scopes = new Stack<RtfScope>();
        }

        public void EnterScope(RtfScope scope, System.Action action)
        {
            Scopes.Push(scope);
            try
            {
                action();
            }
            finally
            {
                // The pop is in finally so that an exception from action does not leave the scope
                // active for InScope.
                Scopes.Pop();
            }
        }

        public bool InScope(RtfScope scope)
        {
            // This is true if the scope is anywhere on the stack, not only at the top.
            return Scopes.Any(s => s == scope);
        }

        public Stack<RtfScope> Scopes { get; private set; }
        public RtfDocument Document { get; private set; }
        public Stack<TextWriter> OutputStack { get; private set; }
        public TextWriter Output
        {
            get
            {
                // Popping the last writer leaves Peek throwing InvalidOperationException.
                return OutputStack.Peek();
            }
        }
    }
}
