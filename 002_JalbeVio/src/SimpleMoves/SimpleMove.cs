using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class SimpleMove.
    /// </summary>
    /// <seealso cref="UnityEngine.MonoBehaviour" />
    public class SimpleMove : XKBehaviour
    {
        /// <summary>
        /// When will this component be updated
        /// </summary>
        public EUpdateMode OperationTime = EUpdateMode.Update;

        /// <summary>
        /// The update control
        /// </summary>
        public JalbeVio.Performance.UpdateController UpdateControl = new JalbeVio.Performance.UpdateController();

        /// <summary>
        /// Reset this instance.
        /// </summary>
        public virtual void Reset()
        {
        }
    }
}
