/// <summary>
/// Orientation modes: none, aligned once or continuously, or facing the camera.
/// </summary>
public enum AlignmentType
{
	NoAlignment,
	ParentAlignedOnce,
	DirectionAlignedOnce,
	DirectionAlignedConstant,
	CameraFacing,
	CameraFacingAxisAligned
}
