/*
 * Stores a duration in seconds together with the unit it was written in, so it can be read from
 * text and written back in that unit. Minutes are multiplied by 60 and game years by 4800 when
 * read, and divided back when written.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

    public enum TimeUnit {
    	Seconds,
    	Minutes,
        Hours,
        GameYear
    }

    public struct TimeValue : StringSerializable {

        private float mTime;
        private TimeUnit mTimeUnit;
        
        /// <summary>
        /// Both fields are assigned before init is called, because a struct constructor must assign
        /// every field before it can call an instance method.
        /// </summary>
        public TimeValue(float time, TimeUnit timeUnit = TimeUnit.Seconds) {
            mTime = 0f;
            mTimeUnit = TimeUnit.Seconds;
            init (time, timeUnit);
        }

        public void init(float time, TimeUnit timeUnit) {
        	switch (timeUnit) {
	        	case TimeUnit.Minutes:
	        		time *= 60f;
	        		break;
                case TimeUnit.GameYear:
                    time *= 4800f;
                    break;
	        }
        	mTime = time;
        	mTimeUnit = timeUnit;
        }
        
        /// <summary>
        /// The value is in seconds. Setting it leaves the unit unchanged, so toString then reports
        /// the new value in the old unit.
        /// </summary>
        public float Value {
        	get { return mTime; }
        	set { mTime = value; }
        }
        
        public override string ToString() {
            return toString();
        }
        
        public string toString() {
        	switch (mTimeUnit) {
        		case TimeUnit.Minutes:
		        	return (mTime / 60f) + "m";
                case TimeUnit.GameYear:
                    return (mTime / 4800f) + "y";
        	}
        	return mTime.ToString();
        }
        
        /// <summary>
        /// Example: "1.5y" parses as 1.5 game years and is stored as 7200 seconds, "2m" becomes 120
        /// seconds, and text with neither suffix is read as seconds. float.Parse throws on text it
        /// cannot read.
        /// </summary>
        public void fromString(string str) {
        	if (str.EndsWith("y")) {
        		str = str.Replace("y", string.Empty);
        		init(float.Parse(str), TimeUnit.GameYear);
	        } else if (str.EndsWith("m")) {
	        	str = str.Replace("m", string.Empty);
	        	init(float.Parse(str), TimeUnit.Minutes);
	        } else {
	        	init(float.Parse(str), TimeUnit.Seconds);
	        }
        }
    }
}
