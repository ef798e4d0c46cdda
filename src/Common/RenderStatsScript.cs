/*
 * Samples Unity's render profiler counters and logs the latest vertex and triangle counts to the
 * console every frame. The recorders are started in OnEnable and disposed in OnDisable, so each
 * enable/disable cycle starts and releases one set of recorders.
 */
using System.Text;
using Unity.Profiling;
using UnityEngine;

public class RenderStatsScript : MonoBehaviour
{

    

    string statsText;

    ProfilerRecorder setPassCallsRecorder;
    ProfilerRecorder drawCallsRecorder;
    ProfilerRecorder verticesRecorder;
    ProfilerRecorder trianglesRecorder;

    void OnEnable()
    {
        setPassCallsRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "SetPass Calls Count");
        drawCallsRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Draw Calls Count");
        verticesRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Vertices Count");
        trianglesRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Triangles Count");
    }

    void OnDisable()
    {
        setPassCallsRecorder.Dispose();
        drawCallsRecorder.Dispose();
        verticesRecorder.Dispose();
        trianglesRecorder.Dispose();
    }

    void Update()
    {
        var sb = new StringBuilder(500);
        
        // Valid is false when the named counter could not be bound. In that case its line is left
        // out, and if both are invalid an empty line is still logged.
        if (verticesRecorder.Valid)
            sb.AppendLine($"Vertices: {verticesRecorder.LastValue}");
            
        if (trianglesRecorder.Valid)
            sb.AppendLine($"Triangles: {trianglesRecorder.LastValue}");

        Debug.Log(sb);
    }
}
