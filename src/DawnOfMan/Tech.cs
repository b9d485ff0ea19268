/*
 * An entity that opts out of per-frame updates and does nothing on destroy.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
    public class Tech : Entity {

        public Tech() : base() {
        }

        public override void destroy() {
        }
        
        public override bool hasToUpdate() {
            return false;
        }
    }
}
