// The VR code's enums: headsets, move modes, laser and teleport options, the primary hand's state (MoveMode and LaserPointerMode are stored in PlayerPrefs as ints).
public enum HeadsetType
{
    None,
    Vive,
    OculusRift,
    OculusRiftS,
    OculusQuest,
    OculusQuest2,
    Emulated
}

public enum MoveMode
{
    Teleport,
    Walkthrough,
    Flythrough
}

public enum LaserPointerMode
{
    Parabol,
    Ray
}

public enum TeleportCollisionMode
{
    Through,
    Collide
}

public enum TeleportOrientationMode
{
    Gyroscope,
    Joystick,
    Both
}

public enum ElevatorControlMode
{
    VelocityWithAngle,
    PositionWithAngle
}

public enum HandState
{
    None,
    PointerUI,
    Mover,
    Elevator3D
}
