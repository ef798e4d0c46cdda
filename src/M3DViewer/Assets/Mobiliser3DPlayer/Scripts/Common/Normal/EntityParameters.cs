/*
 * Holds one geometric entity tied to a game object, namely its position, orientation, type,
 * sampled points, optional circle points and radius, with helpers that measure the sampled points.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityParameters
{
    public GameObject gameobjectLinked;
    public Vector3 position;
    public Vector3 orientation;
    public EntityType type;
    /// <summary>
    /// GetRadius treats these points as local to gameobjectLinked and converts them to world space;
    /// the other helpers use them as stored.
    /// </summary>
    public List<Vector3> points;
    public List<Vector3> pointsCircle;

    public float radius;

    public EntityParameters()
    {
    }

    public EntityParameters(GameObject gameobjectLinked, Vector3 position, Vector3 orientation, EntityType type, List<Vector3> points, List<Vector3> pointsCircle = null, float radius = 0.0f)
    {
        this.gameobjectLinked = gameobjectLinked;
        this.position = position;
        this.orientation = orientation;
        this.type = type;
        this.points = points;
        this.pointsCircle = pointsCircle;
        this.radius = radius;
    }

    /// <summary>
    /// Passes the world distance from each point to position through Utils.Median; returns 0 when
    /// there are no points, and needs gameobjectLinked set when there are.
    /// </summary>
    public float GetRadius()
    {
        float radius = 0;
        if (this.points.Count > 0)
        {
            List<float> distances = new List<float>();

            foreach (Vector3 point in points)
            {
                distances.Add(Vector3.Distance(this.gameobjectLinked.transform.TransformPoint(point), this.position));
            }

            radius = Utils.Median(distances);
        }

        return radius;

    }

    /// <summary>
    /// Length of the polyline through the points in list order, in their stored space. Example:
    /// (0,0,0), (3,4,0) and (3,4,1) give 5 + 1 = 6; fewer than two points give 0.
    /// </summary>
    public float GetApproximateCurveDistance()
    {
        float approximateCurveDistance = 0;
        if (this.points.Count > 0)
        {
            for (int i = 1; i < this.points.Count; i++)
            {
                approximateCurveDistance += Vector3.Distance(this.points[i - 1], this.points[i]);
            }
        }
        return approximateCurveDistance;
    }

    /// <summary>
    /// Point farthest from the first one, which needs at least one point. Ties keep the earlier
    /// point, and a single point returns itself.
    /// </summary>
    public Vector3 GetCurveOppositePoint()
    {
        float distance = 0;
        Vector3 pointEstimated = this.points[0];

        for (int i = 1; i < this.points.Count; i++)
        {
            if (Vector3.Distance(this.points[0], this.points[i]) > distance)
            {
                distance = Vector3.Distance(this.points[0], this.points[i]);
                pointEstimated = this.points[i];
            }
        }
        return pointEstimated;
    }
}
