/*
 * Picks one entity out of a list: either the nearest by squared distance, or the one with the
 * lowest score from a caller predicate, optionally also requiring that a given Being can reach it.
 * Each search comes as a pair. One public overload starts from no result and float.MaxValue. The
 * other takes the current best and a ref minimum, updates them in place and returns the best, so
 * the same search can be continued through several lists in turn. Comparisons use strict
 * less-than, so among equal candidates the earliest one seen is kept. Two helpers compute
 * distance-sum scores for combat positions.
 */
using System.Collections.Generic;
using UnityEngine;


namespace DawnOfMan {

    public static class EntitySearch {

        /// <summary>
        /// Returns null when the list is null, empty, or holds no T that passes the predicate.
        /// </summary>
        public static T findNearestPredicate<T>(List<Entity> entities, Vector3 position, EntityPredicate<T> predicate, object parameter = null)
            where T : PhysicalEntity {
            T nearestEntity = null;
            float minDistance = float.MaxValue;
            return (T)findNearestPredicate(entities, position, predicate, parameter, nearestEntity, ref minDistance); 
        }

        /// <summary>
        /// minDistance is a squared distance: an entity at (3,4,0) from an origin position gives
        /// 25, not 5, so any limit passed in must already be squared.
        /// </summary>
        public static PhysicalEntity findNearestPredicate<T>(
                List<Entity>    entities
        ,       Vector3         position
        ,       EntityPredicate<T> predicate
        ,       object          parameter
        ,       PhysicalEntity  nearestEntity
        ,   ref float           minDistance
        ) where T : PhysicalEntity {
            if (entities != null) {
                int entityCount = entities.Count;
                for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex) {
                    // The as-cast skips elements that are not T instead of throwing.
                    T entity = entities[entityIndex] as T;
                    if (entity != null && predicate(entity, parameter)) {
                        float distance = ( entity.getPosition() - position).sqrMagnitude;
                        if (distance < minDistance) {
                            minDistance = distance;
                            nearestEntity = entity;
                        }
                    }
                }
            }
            return nearestEntity;
        }

        public static T findNearestReachablePredicate<T>(List<Entity> entities, Being being, Vector3 position, EntityPredicate<T> predicate, object parameter = null)
            where T : PhysicalEntity
        {
            T nearestEntity = null;
            float minDistance = float.MaxValue;
            return (T)findNearestReachablePredicate(entities, being, position, predicate, parameter, nearestEntity, ref minDistance);
        }

        public static PhysicalEntity findNearestReachablePredicate<T>(
                List<Entity>    entities
        ,       Being           being
        ,       Vector3         position
        ,       EntityPredicate<T> predicate
        ,       object          parameter
        ,       PhysicalEntity  nearestEntity
        ,   ref float           minDistance
        ) where T : PhysicalEntity
        {
            if (entities != null) {
                int entityCount = entities.Count;
                for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex) {
                    T entity = entities[entityIndex] as T;
                    if ( entity != null && predicate(entity, parameter)) {
                        float distance = ( entity.getPosition() - position).sqrMagnitude;
                        // reachable is asked only after an entity has passed the predicate and
                        // already beats the current minimum, so it runs only for candidates that
                        // would otherwise win.
                        if (distance < minDistance && being.reachable(entity)) {
                            minDistance = distance;
                            nearestEntity = entity;
                        }
                    }
                }
            }
            return nearestEntity;
        }

        public static T findBestPredicate<T>(List<Entity> entities, Vector3 position, EntityScorePredicate<T> predicate, object parameter = null)
            where T : PhysicalEntity
        {
            T bestEntity = null;
            float minScore = float.MaxValue;
            return (T)findBestPredicate(entities, position, predicate, parameter, bestEntity, ref minScore);
        }

        /// <summary>
        /// Unlike the nearest searches, every element is hard-cast to T, so a non-T element throws
        /// InvalidCastException, and a null element reaches the predicate as null. The predicate
        /// receives the position and writes its score through the ref; lower is better.
        /// </summary>
        public static PhysicalEntity findBestPredicate<T>(
                List<Entity>    entities
        ,       Vector3         position
        ,       EntityScorePredicate<T> predicate
        ,       object          parameter
        ,       PhysicalEntity  bestEntity
        ,   ref float           minScore
        ) where T : PhysicalEntity {
            if (entities != null) {
                int entityCount = entities.Count;
                float entityScore;
                for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex) {
                    T entity = (T)entities[entityIndex];
                    // The score is seeded with 0, so a predicate that returns true without writing
                    // a score wins over any positive minimum.
                    entityScore = 0f;
                    if (predicate(entity, position, parameter, ref entityScore) && entityScore < minScore) {
                        minScore = entityScore;
                        bestEntity = entity;
                    }
                }
            }
            return bestEntity;
        }

        public static T findBestPredicateTyped<T>(List<T> entities, Vector3 position, EntityScorePredicate<T> predicate, object parameter)
            where T : PhysicalEntity
        {
            T bestEntity = null;
            float minScore = float.MaxValue;
            return (T)findBestPredicateTyped(entities, position, predicate, parameter, bestEntity, ref minScore);
        }

        public static PhysicalEntity findBestPredicateTyped<T>(
                List<T>         entities
        ,       Vector3         position
        ,       EntityScorePredicate<T> predicate
        ,       object          parameter
        ,       PhysicalEntity  bestEntity
        ,   ref float           minScore
        ) where T : PhysicalEntity {
            if (entities != null) {
                int entityCount = entities.Count;
                float entityScore;
                for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex) {
                    T entity = entities[entityIndex];
                    // The score is seeded with float.MaxValue here, so a predicate that returns
                    // true without writing a score can never be chosen.
                    entityScore = float.MaxValue;
                    if (predicate(entity, position, parameter, ref entityScore) && entityScore < minScore) {
                        minScore = entityScore;
                        bestEntity = entity;
                    }
                }
            }
            return bestEntity;
        }

        public static T findBestReachablePredicate<T>(List<Entity> entities, Being being, EntityScorePredicate<T> predicate, object parameter)
            where T : PhysicalEntity
        {
            T bestEntity = null;
            float minScore = float.MaxValue;
            return (T)findBestReachablePredicate(entities, being, predicate, parameter, bestEntity, ref minScore);
        }

        /// <summary>
        /// There is no position parameter; the being's own position is passed to the predicate for
        /// every element.
        /// </summary>
        public static PhysicalEntity findBestReachablePredicate<T>(
                List<Entity>    entities
        ,       Being           being
        ,       EntityScorePredicate<T> predicate
        ,       object          parameter
        ,       PhysicalEntity  bestEntity
        ,   ref float           minScore
        ) where T : PhysicalEntity {
            if (entities != null) {
                int entityCount = entities.Count;
                for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex) {
                    T entity = (T)entities[entityIndex];
                    float entityScore = 0f;
                    // Evaluation runs left to right: the predicate first, then the score against
                    // the minimum, and only then reachability.
                    if (predicate(entity, being.getPosition(), parameter, ref entityScore) && entityScore < minScore && being.reachable(entity)) {
                        minScore = entityScore;
                        bestEntity = entity;
                    }
                }
            }
            return bestEntity;
        }

        public static T findBestReachablePredicateTyped<T>(List<T> entities, Being being, EntityScorePredicate<T> predicate, object parameter)
            where T : PhysicalEntity {
            T bestEntity = null;
            float minScore = float.MaxValue;
            return (T)findBestReachablePredicateTyped(entities, being, predicate, parameter, bestEntity, ref minScore);
        }

        public static PhysicalEntity findBestReachablePredicateTyped<T>(
                List<T>         entities
        ,       Being           being
        ,       EntityScorePredicate<T> predicate
        ,       object          parameter
        ,       PhysicalEntity  bestEntity
        ,   ref float           minScore
        ) where T : PhysicalEntity {
            if (entities != null) {
                int entityCount = entities.Count;
                for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex) {
                    T entity = entities[entityIndex];
                    // As in findBestPredicateTyped, an unwritten score stays float.MaxValue and
                    // cannot win.
                    float entityScore = float.MaxValue;
                    if (predicate(entity, being.getPosition(), parameter, ref entityScore) && entityScore < minScore && being.reachable(entity)) {
                        minScore = entityScore;
                        bestEntity = entity;
                    }
                }
            }
            return bestEntity;
        }

        /// <summary>
        /// Sums half the distance to humanPosition with the full distance to avgRaiderPosition. A
        /// point 4 from the human and 6 from the raiders scores 2 + 6 = 8.
        /// </summary>
        public static float getCombatPositionScore(Vector3 position, Vector3 humanPosition, Vector3 avgRaiderPosition) {
            float score = Vector3.Distance(position, humanPosition) * 0.5f;
            score += Vector3.Distance(position, avgRaiderPosition);
            return score;
        }

        /// <summary>
        /// Same as getCombatPositionScore, except the distance to animalPosition is not halved, so
        /// distances of 4 and 6 give 10.
        /// </summary>
        public static float getAnimalCombatPositionScore(Vector3 position, Vector3 animalPosition, Vector3 avgRaiderPosition) {
            float score = Vector3.Distance(position, animalPosition);
            score += Vector3.Distance(position, avgRaiderPosition);
            return score;
        }

    }
}
