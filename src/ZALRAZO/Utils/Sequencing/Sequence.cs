using System;

namespace ZALRAZO.Utils.Sequencing
{
    /// <summary>
    /// Completion handle of a chain of animations (the screwdriver's screwing and unscrewing): the
    /// code running the chain completes it at the end; whoever got the handle can test or wait for
    /// that.
    /// </summary>
    public class Sequence
    {
        public bool isCompleted { get; private set; }

        /// <summary>
        /// Raised once, when the sequence completes.
        /// </summary>
        public event Action OnComplete;

        public void Complete()
        {
            if (isCompleted)
                return;

            isCompleted = true;

            if (OnComplete != null)
                OnComplete();
        }
    }
}
