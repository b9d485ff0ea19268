/*
 * Keeps the list of live messages, with the newest at index 0, and drives them every frame.
 * Dismissed messages do not take a stack slot, so the remaining ones close the gap while the
 * dismissed ones slide out. Adding a message can merge it into a condensable one, drop it as a
 * unique duplicate, or insert it and dismiss the message with the least time left once more than
 * six are present. Expired messages are removed one per update.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class MessageLog : TransientSingleton<MessageLog>
    {
        // --- PROPERTIES

        private List<Message> mMessages = new List<Message>();

        private const int MaxMesages = 6;

        // --- METHODS

        public MessageLog()
        {
        }

        public override void destroy()
        {
            base.destroy();

            mMessages = null;
        }

        public void update(float timeStep)
        {
            // While a modal panel is open, no message moves or counts down.
            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                int index = 0;
                for (int i = 0; i < mMessages.Count; i++)
                {
                    mMessages[i].update(timeStep, index);

                    // A dismissed message is updated with the same slot as the next message, so
                    // the stack closes up underneath it.
                    if (!mMessages[i].isDismissed())
                    {
                        index++;
                    }
                }

                for (int i = 0; i < mMessages.Count; i++)
                {
                    if (mMessages[i].isTimeUp())
                    {
                        removeMessage(i);
                        // Only one message is removed per update; the break avoids stepping over
                        // the entry that shifts into index i.
                        break;
                    }
                }
            }
        }

        public void add(string text, Texture2D actionIcon, object target, MessageFlags flags = MessageFlags.None)
        {
            add(text, null, actionIcon, null, target, flags);
        }

        public void add(string text, Texture2D actionIcon, Texture2D targetIcon, object target, MessageFlags flags = MessageFlags.None)
        {
            add(text, null, actionIcon, targetIcon, target, flags);
        }

        public void add(string text, string condensedText, Texture2D actionIcon, Texture2D targetIcon, object target, MessageFlags flags = MessageFlags.None)
        {
            // Without a condensed text, the full text is used, so condensable merging then matches
            // on the full text.
            if (condensedText == null)
            {
                condensedText = text;
            }

            for (int i = 0; i < mMessages.Count; i++)
            {
                Message message = mMessages[i];
                // The flags of the existing message decide the match, not the flags passed in. A
                // matching condensable message absorbs the new one without refreshing its timer.
                if (message.hasAnyFlag(MessageFlags.Condensable) && message.getCondensedText() == condensedText)
                {
                    message.incRepeat();
                    return;
                }
                else if (message.hasAnyFlag(MessageFlags.Unique) &&
                    message.getText() == text &&
                    message.getActionIcon() == actionIcon)
                {
                    return;
                }
            }

            Message newMessage = new Message(text, condensedText, actionIcon, targetIcon, target, flags);

            // Index 0 is the newest message and takes slot 0 in update.
            mMessages.Insert(0, newMessage);

            newMessage.init();

            // The limit is enforced by dismissing, not removing, so the list can hold more than
            // six while dismissed panels finish sliding out.
            if (mMessages.Count > MaxMesages)
            {
                int oldestMessage = -1;
                float timeLeft = float.MaxValue;
                // Starts at 1 so the message just added is never the one dismissed;
                // already-dismissed messages are skipped.
                for (int i = 1; i < mMessages.Count; i++)
                {
                    float iTimeLeft = mMessages[i].getTimeLeft();
                    if (!mMessages[i].isDismissed() && iTimeLeft < timeLeft)
                    {
                        timeLeft = iTimeLeft;
                        oldestMessage = i;
                    }
                }

                if (oldestMessage != -1)
                {
                    mMessages[oldestMessage].dismiss();
                }
            }
        }

        public void clearTarget(object target)
        {
            for (int i = 0; i < mMessages.Count; i++)
            {
                // Compares with object ==, which is a reference comparison, so a boxed value such
                // as a Vector3 matches only the same boxed instance.
                if (mMessages[i].getTarget() == target)
                {
                    mMessages[i].dismiss();
                }
            }
        }

        private void removeMessage(int i)
        {
            mMessages[i].destroy();
            mMessages.RemoveAt(i);
        }
    }
}
