/*
 * Asset that pairs an Id string with a prefab.
 */
using UnityEngine;

namespace AssetsCore {
public class View : ScriptableObject
{
	public string       	Id;
    public GameObject       Prefab;
}

} // namespace AssetsCore
