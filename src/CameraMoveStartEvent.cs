/// <summary>
/// Published when a path move starts. The completed event follows after the move's duration.
/// </summary>
public class CameraMoveStartEvent
{
	public CameraMovePath Path { get; set; }
}

public class CameraMoveCompletedEvent
{
	public CameraMovePath Path { get; set; }
}
