/// <summary>
/// How a RopeAttachedObject is joined to the rope.
/// </summary>
public enum RopeAttachmentJointType
{
	Fixed,
	Hinge
}
