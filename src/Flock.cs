/*
 * Steers a group of Bird components with boids-style rules run in FixedUpdate. Each step it
 * refreshes the shared goal and then recomputes flockingVelocity for a fixed number of birds in
 * round-robin order, acting only on birds that are Flocking or ReturningToPosition.
 * CalculateAgentVelocity blends several terms: alignment with a goal pull, cohesion, separation, a
 * forward obstacle sphere cast and random noise. It adds the result to the bird's heading and
 * renormalises it, and the Bird turns that direction into motion. SetGoalPosition can retarget the
 * flock, but while haveAgentsFollow is on, the next fixed step overwrites the goal with
 * followTarget.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flock : MonoBehaviour
{
    public List<Bird> birds;
    /// <summary>
    /// Number of birds removed at random from an assigned list in Awake; unused when the list is
    /// gathered from children.
    /// </summary>
    public int numToDestroyOnStart;
    public Transform followTarget;

    public bool haveAgentsFollow = true;
    public float agentFollowStrength = 0.5f;
    /// <summary>
    /// Birds recomputed per fixed step: with 25 birds and 10 per step, each bird is refreshed about
    /// every 2.5 steps.
    /// </summary>
    public int agentUpdatesPerFixedUpdate = 10;
    public float neighbourhoodRadius = 3.0f;
    public int maxNumNeighboursToCheck = 10;
    public float noiseStrength = 0.3f;
    public float alignmentStrength = 0.5f;
    public float cohesionStrength = 0.05f;
    public float neighbourAvoidanceRadius = 1.0f;
    public float neighbourAvoidanceStrength = 0.2f;
    public LayerMask obstacleLayerMask;
    public float obstacleAvoidanceCheckDistance = 3.0f;
    public float obstacleAvoidanceRayThickness = 0.2f;
    public float obstacleAvoidanceStrength = 3;

    /// <summary>
    /// Round-robin cursor into birds, wrapped with modulo so that each step continues where the
    /// last one stopped.
    /// </summary>
    int agentUpdateIndex;

    Vector3 currentGoalPosition;
    float currentFollowStrength;
    Bird currentNeighbour;

    void Awake()
    {
        // An empty or unassigned list is filled from child birds; an assigned list is thinned
        // instead.
        if (birds == null || birds.Count == 0)
        {
            birds = new List<Bird>(GetComponentsInChildren<Bird>());
        }
        else
        {
            for (var i = 0; i < numToDestroyOnStart; i++)
            {
                var index = Random.Range(0, birds.Count);
                Destroy(birds[index].gameObject);
                birds.RemoveAt(index);
            }
        }
        
        if (followTarget == null)
        {
            // Without a target, the flock follows this object.
            followTarget = transform;
        }

    }

    void FixedUpdate()
    {
        if (birds.Count == 0)
        {
            return;
        }

        if (haveAgentsFollow)
        {
            // Refreshes the shared goal every step. A bird with overrideFlockGoal steers toward its
            // own goal instead, leaving this one to the others.
            SetGoalPosition(followTarget.position, agentFollowStrength);
        }
        
        for (var i = 0; i < agentUpdatesPerFixedUpdate; i++)
        {
            // Resting and Feasting birds are skipped but still advance the cursor.
            if (birds[agentUpdateIndex].currentstate == BirdState.Flocking || birds[agentUpdateIndex].currentstate == BirdState.ReturningToPosition)
            {
                CalculateAgentVelocity(birds[agentUpdateIndex]);
            }
            agentUpdateIndex++;
            // If agentUpdatesPerFixedUpdate exceeds the bird count, some birds are recomputed more
            // than once in a step.
            agentUpdateIndex %= birds.Count;
        }
    }

    /// <summary>
    /// Sets the goal and pull strength used by birds without an override, until the next call.
    /// </summary>
    public void SetGoalPosition(Vector3 goalPosition, float followStrength)
    {
        currentGoalPosition = goalPosition;
        currentFollowStrength = followStrength;
    }

    void CalculateAgentVelocity(Bird bird)
    {
        var agentPosition = bird.transform.position;

        Vector3 neighbourVelocity = Vector3.zero;
        Vector3 towardsCentre = Vector3.zero;
        Vector3 neighbourAvoidance = Vector3.zero;
        Vector3 obstacleAvoidance = Vector3.zero;
        Vector3 noise;

        Vector3 neighbourPosition;
        float distToNeighbour;

        int numNeighbours = 0;
        int numNeighboursTooClose = 0;

        // Gathers neighbours within neighbourhoodRadius, skipping this bird and resting birds, so
        // perched birds neither attract nor repel flyers.
        for (int i = 0; i < birds.Count; i++)
        {
            currentNeighbour = birds[i];
            if (currentNeighbour == bird)
            {
                continue;
            }

            if (currentNeighbour.currentstate == BirdState.Resting)
            {
                continue;
            }
            
            neighbourPosition = currentNeighbour.transform.position;
            
            distToNeighbour = Vector3.Distance(neighbourPosition, agentPosition);
            if (distToNeighbour <= neighbourhoodRadius)
            {
                numNeighbours++;
                
                // add neighbours velocity
                neighbourVelocity += currentNeighbour.flockingVelocity;
                
                // add neighbours position
                towardsCentre += neighbourPosition;
                
                if (distToNeighbour <= neighbourAvoidanceRadius)
                {
                    numNeighboursTooClose++;
                
                    // only avoid neighbours within avoidance radius
                    neighbourAvoidance += (agentPosition - neighbourPosition) / distToNeighbour;
                }
            }
        }

        if (obstacleAvoidanceStrength > 0)
        {
            int numObstaclesHit = 0;
            RaycastHit hit;
            // A single sphere cast along the bird's facing, so there is at most one hit; its
            // surface normal turns the bird away from the obstacle.
            if (Physics.SphereCast(agentPosition, obstacleAvoidanceRayThickness, bird.transform.forward, out hit,
                obstacleAvoidanceCheckDistance, obstacleLayerMask))
            {
                obstacleAvoidance += hit.normal;
                numObstaclesHit++;
            }

            if (numObstaclesHit > 0)
            {
                obstacleAvoidance /= numObstaclesHit;
                obstacleAvoidance.Normalize();
            }
        }
        
        // Averages only when neighbours exist; with none, these terms stay zero and Normalize
        // leaves them zero.
        if (numNeighbours > 0)
        {
            neighbourVelocity /= numNeighbours;
            
            towardsCentre /= numNeighbours;
            // Turns the average neighbour position into an offset from this bird.
            towardsCentre = towardsCentre - agentPosition;

            neighbourAvoidance /= numNeighboursTooClose;
        }

        Vector3 goalPosition = currentGoalPosition;
        float followStrength = currentFollowStrength;
        if (bird.overrideFlockGoal)
        {
            goalPosition = bird.goalPositionOverride;
            followStrength = bird.goalFollowStrengthOverride;
        }
        // The goal pull is added before normalising, so distance matters: a goal 20 units away at
        // strength 0.5 contributes 10, far outweighing an averaged neighbour heading of length at
        // most 1.
        neighbourVelocity += (goalPosition - agentPosition) * followStrength;
        
        // Each term becomes a pure direction, so its weight below comes only from its strength
        // field.
        neighbourVelocity.Normalize();
        towardsCentre.Normalize();
        neighbourAvoidance.Normalize();

        var agentVelocity = Vector3.zero;
        agentVelocity += neighbourVelocity * alignmentStrength;
        agentVelocity += towardsCentre * cohesionStrength;
        agentVelocity += neighbourAvoidance * neighbourAvoidanceStrength;
        agentVelocity += obstacleAvoidance * obstacleAvoidanceStrength;

        noise = Random.onUnitSphere * noiseStrength;

        agentVelocity += noise;
        
        // Adds the change to the existing heading and renormalises, so flockingVelocity stays unit
        // length and turns gradually rather than snapping.
        bird.flockingVelocity += agentVelocity;
        bird.flockingVelocity.Normalize();
    }

    void OnDrawGizmos()
    {
    }
}
