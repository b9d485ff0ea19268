/*
 * Entity type for temporary bank entities: it has the fixed id "TemporaryBank" and a display name
 * supplied by the caller.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

    public class BankEntityType : PhysicalEntityType {

        public BankEntityType(string name) : base() {
        	mId = "TemporaryBank";
	        mName = name;
        }
    }
}
