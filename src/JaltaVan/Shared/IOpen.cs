/*
 * Declares a contract for opening the folder that holds a given file.
 */
using UnityEngine;

namespace JaltaVan.Shared
{
	public interface IOpen
	{
		void OpenFolderToDisplayFile(string filePath);
	}
}
