/*
 * Pushes an animal out of overlap with its nearest relative. This happens only when canUnclip
 * allows it, the relative is idle, and their distance is below the sum of both max half sizes; the
 * animal then walks straight away by the overlap plus 0.5. Only the reference animal and its
 * followers count as relatives, so an animal without a reference never moves here.
 */
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleAnimalUnclip : AiRule
	{
		public AiRuleAnimalUnclip() { }

		public override bool run(Being being) {
			Animal animal = (Animal) being;

			if (animal.canUnclip()) {
				Animal closestRelative = getNearestRelative(animal);

				if (closestRelative != null && closestRelative.isIdle()) {
					Vector3 difference = closestRelative.getPosition() - being.getPosition();
					float distance = difference.magnitude;
					float sizeSum = closestRelative.getMaxHalfSize() + being.getMaxHalfSize();

					if (distance < sizeSum) {
						Vector3 newDirection = being.getDirection();

						// Below 0.1 units the difference has no usable direction, so the animal
						// keeps its own facing.
						if (distance > 0.1f)
							newDirection = -difference.normalized;

						// Example: half sizes 1 and 1.5 give a sizeSum of 2.5, so at distance 1
						// the animal moves 2.5 - 1 + 0.5 = 2 units away.
						being.goTo(being.getPosition() + newDirection * (sizeSum - distance + 0.5f), 0.2f, this);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Seeds the minimum with the reference animal, then scans its followers, skipping nulls
		/// and this animal. Returns null when there is no reference.
		/// </summary>
		private Animal getNearestRelative(Animal animal) {
			Vector3 position = animal.getPosition();
			float minSquareDistance = float.MaxValue;
			Animal nearestAnimal = null;
			Animal leader = animal.getReference();

			if (leader != null) {
				nearestAnimal = leader;
				minSquareDistance = (leader.getPosition() - position).sqrMagnitude;				
			}

			if (leader != null) {
				int numFollowers = leader.getFollowerCount();

				for (int i = 0; i < numFollowers; i++) {
					Animal other = leader.getFollower(i);

					if (other != null && other != animal) {
						float squareDistance = (other.getPosition() - position).sqrMagnitude;

						if (squareDistance < minSquareDistance) {
							minSquareDistance = squareDistance;
							nearestAnimal = other;
						}
					}
				}
			}

			return nearestAnimal;
		}
	}
}
