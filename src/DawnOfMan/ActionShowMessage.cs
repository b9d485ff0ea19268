/*
 * A scenario action that, when run, looks up a title and a text in the string list and shows them
 * in a message dialog. It then resets the event manager's message timer.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionShowMessage : ScenarioAction
    {
        class State
        {
            public string Title = string.Empty;
            public string Text = string.Empty; 
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            string text = StringList.get(mState.Text);
            text = StringReplacer.replace(text, ReplacementFlags.Controls);

            // Doubling each newline turns single line breaks into paragraph gaps, and Trim removes
            // leading and trailing whitespace.
            TransientSingleton<GameGuiManager>.CurrentInstance.showMessageDialog(StringList.get(mState.Title), text.Replace("\n", "\n\n").Trim());
            TransientSingleton<EventManager>.CurrentInstance.onShowMessage();
        }
    }
}
