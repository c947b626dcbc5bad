// Stand-in for Unity's UI components that src/ uses, each a component of its GameObject.
using System;

namespace UnityEngine.UI
{
	public class Text : Component
	{
		string words = string.Empty;
		public Color color;

		// A change of the words is printed: the console is the screen.
		public string text
		{
			get => words;
			set
			{
				value ??= string.Empty;
				if (value != words)
					Console.WriteLine(gameObject.name + ": " + value);
				words = value;
			}
		}
	}

	public class Slider : Component
	{
		public float value;
	}

	public class Button : Component
	{
		public bool interactable = true;
	}

	public class Image : Component
	{
		public Color color;
	}
}
