/*
 * Holds the current cursor type statically and applies it with Cursor.SetCursor. Each type loads
 * its texture from Resources and uses its own hotspot. Repeated requests for the type already
 * active do nothing.
 */
using UnityEngine;

public static class CursorSetter
{
    /// <summary>
    /// Starts as Standard, so a first ResetCursor or ChangeCursor(Standard) does not call
    /// Cursor.SetCursor.
    /// </summary>
    static CursorType _typeCursor = CursorType.Standard;
    public static CursorType CurrentTypeCursor { get { return _typeCursor; } }

    public static void ResetCursor()
    {
        ChangeCursor(CursorType.Standard);
    }

    public static void ChangeCursor(CursorType typeCursor = CursorType.Standard)
    {
        if (_typeCursor != typeCursor)
        {
            // The type is stored before the texture load, so a later request for the same type is
            // skipped even if the texture was missing.
            _typeCursor = typeCursor;
            Vector2 _cursorHotSpot = Vector2.zero;
            switch (typeCursor)
            {
                case CursorType.Standard:
                    // A null texture restores the hardware system cursor; the early return skips
                    // the Resources load.
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                    return;
                case CursorType.Hand:
                    // The hotspot is the pixel offset within the texture that marks the click
                    // point. Types without a case here (Annotation, Cutting, Exploding, AreaZoom)
                    // keep (0,0).
                    _cursorHotSpot = new Vector2(5,0);
                    break;
                case CursorType.RotationAxis:
                    _cursorHotSpot = new Vector2(11, 11);
                    break;
                case CursorType.Rotation:
                    _cursorHotSpot = new Vector2(10, 0);
                    break;
                case CursorType.Translation:
                    _cursorHotSpot = new Vector2(10, 0);
                    break;
                case CursorType.Zoom:
                    _cursorHotSpot = new Vector2(7, 0);
                    break;
                case CursorType.TextSelect:
                    _cursorHotSpot = new Vector2(1, 7);
                    break;
                case CursorType.MoveSlider:
                    _cursorHotSpot = new Vector2(10, 0);
                    break;
                case CursorType.Measurement:
                    _cursorHotSpot = new Vector2(-5, 10);
                    break;
                case CursorType.MoveComponent:
                    _cursorHotSpot = new Vector2(0, 5);
                    break;
            }

            // The path is built from the enum name. For example, Hand loads
            // "Interface/Cursor/HandCursor". ForceSoftware draws the cursor in software rather
            // than with the hardware cursor.
            Cursor.SetCursor(Resources.Load<Texture2D>("Interface/Cursor/" + typeCursor.ToString() +"Cursor"), _cursorHotSpot, CursorMode.ForceSoftware);
        }
    }

    /// <summary>
    /// Member names form part of Resources paths, so renaming a member changes which texture is
    /// loaded.
    /// </summary>
    public enum CursorType
    {
        Standard,
        Hand,
        RotationAxis,
        Rotation,
        Translation,
        Zoom,
        TextSelect,
        MoveSlider,
        Annotation,
        Measurement,
        Cutting,
        Exploding,
        MoveComponent,
        AreaZoom
    }
}
