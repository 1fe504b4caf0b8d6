/*
 * A control word is written as a backslash, the word, the parameter and a space, through
 * WriteControlWord. Subclasses override GetFinalParameter to turn the stored parameter into the
 * written one, such as a table index. The non-generic form takes any object as its parameter, and
 * a null parameter writes the word alone.
 */
namespace XAMLUtilities.RtfSerialization
{
    /// <summary>
    /// A basic RTF CONTROL WORD.  2.3.1
    /// </summary>
    public class RtfControlWord<TControlParameterType> : RtfItem
    {
        public RtfControlWord()
        {
        }

        public RtfControlWord(string controlWord, TControlParameterType controlParameter)
        {
            ControlWord = controlWord;
            ControlParameter = controlParameter;
        }

        public TControlParameterType ControlParameter { get; set; }

        public string ControlWord { get; set; }

        protected virtual string GetControlWord(RtfContext context)
        {
            return ControlWord;
        }

        public override void Save(RtfContext context)
        {
            // A null ControlWord writes nothing. RtfGroup's parameterless constructor leaves it
            // null, so such groups emit only braces and their contents.
            context.WriteControlWord(ControlWord, GetFinalParameter(context));
        }

        protected virtual object GetFinalParameter(RtfContext context)
        {
            return ControlParameter;
        }
    }

    public class RtfControlWord : RtfControlWord<object>
    {
        public RtfControlWord()
        {
        }

        public RtfControlWord(string controlWord)
            : this(controlWord, null)
        {
        }

        public RtfControlWord(string controlWord, object controlParameter)
            : base(controlWord, controlParameter)
        {
        }
    }

}
