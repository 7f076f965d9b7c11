/// <summary>A prefab placed in the world: its id, position (the bounding box's corner) and rotation.</summary>
public class PrefabInstance
{
	public int id;

	public string name;

	public string filename;

	public Prefab prefab;

	public Vector3i boundingBoxPosition;

	public byte rotation;

	public PrefabInstance(int _id, string _name, Vector3i _position, byte _rotation, Prefab _prefab, int _standaloneBlockSize)
	{
		id = _id;
		name = _name;
		filename = _prefab != null ? _prefab.filename : _name;
		boundingBoxPosition = _position;
		rotation = _rotation;
		prefab = _prefab;
	}
}
