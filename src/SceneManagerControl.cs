/*
 * Inspector-facing wrappers around SceneManager. They map the literal name "Main" to the
 * configured main scene. With FadeLoad set, they first spawn the "FadeOut" resource and keep it
 * alive across the scene change.
 */
using UnityEngine;

public class SceneManagerControl : MonoBehaviour
{

    public bool FadeLoad;

    public void Load(string name)
    {
        if (name == "Main")
            name = SceneManager.Instanse.MainSceneName;
        if (this.FadeLoad)
        {
            GameObject obj = Instantiate(Resources.Load("FadeOut")) as GameObject;
            DontDestroyOnLoad(obj);
            SceneManager.Load(name);
        }
        else
            SceneManager.Load(name);
    }

    public void LoadWithoutLoader(string name)
    {
        if (name == "Main")
            name = SceneManager.Instanse.MainSceneName;
        SceneManager.Load(name, false);
    }

    public void Previous()
    {
        SceneManager.Previous();
    }

    public void Restart()
    {
        SceneManager.Restart();
    }


}
