/*
 * Non-generic wrapper base whose owner is any IRulesEnginePropertyWrapper.
 */
namespace RulesEngineCommon
{
    public abstract class RulesEnginePropertyWrapperBase : RulesEnginePropertyWrapperBase<IRulesEnginePropertyWrapper>
    {
    }

}
