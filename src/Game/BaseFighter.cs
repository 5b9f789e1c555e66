using UnityEngine;

namespace Game
{
    /// <summary>
    /// A fighter in the scene: its ids, its model and the animation played on it.
    /// </summary>
    public class BaseFighter
    {
        public uint Id;
        /// <summary>
        /// Row of the unit table.
        /// </summary>
        public uint csvID;
        public FighterKind Kind;
        public string ModelName;
        public GameObject Object;
        public Animator Animation;
        /// <summary>
        /// Object shown over the model, when there is one.
        /// </summary>
        public GameObject a3751;

        private string currAnim;

        public bool IsClash()
        {
            return Kind == FighterKind.eClash;
        }

        /// <summary>
        /// Loads the model named ModelName, with its Animator.
        /// </summary>
        protected virtual void RefreshModel()
        {
            Object = Resources.Load(ModelName, typeof(GameObject)) as GameObject;
            Animation = Object != null ? Object.GetComponent<Animator>() : null;
        }

        /// <summary>
        /// bRestart plays the clip from its start even if it is already playing.
        /// </summary>
        public void Play(string anim, int layer, bool bRestart)
        {
            currAnim = anim;
            if (Animation != null)
            {
                Animation.Play(anim, layer, bRestart ? 0f : float.NegativeInfinity);
            }
        }

        /// <summary>
        /// Answers from the last Play, with or without a model.
        /// </summary>
        public bool IsPlay(string anim)
        {
            return currAnim == anim;
        }

        public void SetAnimSpeed(float speed)
        {
            if (Animation != null)
            {
                Animation.speed = speed;
            }
        }
    }
}
