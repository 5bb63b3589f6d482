/*
 * The first constructed subclass instance registers itself as Instance. Any further construction
 * throws until Destroy clears it.
 */
using System;

public abstract class Singleton<T> where T : Singleton<T>
{
    public Singleton()
    {
		if(Instance == null)
		{
			Instance = (T) this;
		}
		else
		{
			throw new Exception("Can't be create twice!");
		}
    }

	public static T Instance
	{ 
		get;
		private set;
	}

	public static T Inst()
	{
		return Instance;
	}
	public void Destroy()
	{
		Instance = default(T);
	}
};
