namespace Causality.View.Components
{
	/// <summary>
	/// The level editor's tool; Move is the default.
	/// </summary>
	public enum EditorMode
	{
		Move,
		Edit,
		AddTile,
		RemoveTile,
		Connections,
		CameraPoint,
		Strut,
		Element,
	}
}
