/*
 * Extension writers that target the context's current output. WriteGroup wraps whatever the action
 * writes in braces. WriteControlWord writes a backslash, the word, the parameter and a trailing
 * space: ("f", 2) gives "\f2 ", and a null parameter gives the word alone.
 */
namespace XAMLUtilities.RtfSerialization
{
    public static class RtfHelpers
    {
        public static void WriteGroup(this RtfContext context, System.Action<RtfContext> action)
        {
            context.Output.Write("{");
            action(context);
            context.Output.Write("}");
        }

        public static void WriteControlWord(this RtfContext context, string controlWord, object controlParameter)
        {
            // A null word writes nothing at all, not even the space.
            if (controlWord != null)
            {
                context.Output.Write(string.Format(@"\{0}{1} ", controlWord, controlParameter));
            }
        }
    }
}
