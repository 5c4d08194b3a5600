/*
 * Typed state machine for AI owners that adds nothing beyond passing the owner to SimpleFSM.
 */
using JalbeVio;

public sealed class AIFSM : SimpleFSM<AI>
{
    #region Constructor / Destructor
    public AIFSM(AI owner) : base(owner)
    {
    }
    #endregion Constructor / Destructor
}
