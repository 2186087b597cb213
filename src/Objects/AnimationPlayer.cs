using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Widgets;
using Wizard.Logic;
using Wizard.Reels;

namespace Wizard.Objects
{
    /// <summary>
    /// Holds one win animation per type: creates those the winning lines show, loads them from the
    /// "winanimation" content, runs them and hands them out. The slot machine updates it.
    /// </summary>
    public class AnimationPlayer : Widget
    {
        private readonly Dictionary<SlotAnimationType, SlotAnimation> animations = new Dictionary<SlotAnimationType, SlotAnimation>();

        public AnimationPlayer(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
        }

        /// <summary>
        /// Creates the animations of the winning lines that it does not hold yet.
        /// </summary>
        public void AddFromPayLines(PayLines payLines, Slotmachine slotmachine)
        {
            List<SlotAnimationType> types = new List<SlotAnimationType>();
            payLines.ToAnimationList(types, slotmachine);
            lock (animations)
                foreach (SlotAnimationType type in types)
                    if (!animations.ContainsKey(type))
                        animations[type] = AnimationFactory.CreateAnimation(type, manager);
        }

        /// <summary>
        /// Loads the animations added since the last load; returns when they are loaded.
        /// </summary>
        public void StartLoading()
        {
            LoadAll();
        }

        /// <summary>
        /// Loads every animation held that is not loaded.
        /// </summary>
        public void LoadAll()
        {
            ContentManager content = manager.ContentByName("winanimation");
            foreach (SlotAnimation animation in Animations())
                if (!animation.IsLoaded)
                    animation.LoadContent(content);
        }

        /// <summary>
        /// The animation of the type, or null when it is not held.
        /// </summary>
        public SlotAnimation GetAnimation(SlotAnimationType type)
        {
            SlotAnimation animation;
            lock (animations)
                return animations.TryGetValue(type, out animation) ? animation : null;
        }

        public void UnloadAnimations()
        {
            UnLoadContent();
            lock (animations)
                animations.Clear();
        }

        public override void UnLoadContent()
        {
            foreach (SlotAnimation animation in Animations())
                animation.ReleaseContent();
        }

        public override void Update(GameTime gameTime)
        {
            foreach (SlotAnimation animation in Animations())
                animation.Update(gameTime);
        }

        private SlotAnimation[] Animations()
        {
            lock (animations)
                return animations.Values.ToArray();
        }
    }
}
