/*
 * Attaches a directory string and an optional extension to a serialized field; both are set once
 * by a constructor and exposed read-only through Directory and Extension.
 */
using UnityEngine;

// FIELD ATTRIBUTE FOR SELECTING A FILE FROM A DIRECTORY
public class SelectFromDirectoryAttribute : PropertyAttribute
{
	#region Instance Variables
	
	private string m_directory;
	/// <summary>
	/// With the one-argument constructor Extension stays the empty string rather than null.
	/// </summary>
	private string m_extension = string.Empty;
	
	#endregion	// Instance Variables
	
	#region Constructors
	
	public SelectFromDirectoryAttribute( string directory ) 
	{
		m_directory = directory;
	}
	
	public SelectFromDirectoryAttribute( string directory, string extension ) 
	{
		m_directory = directory;
		m_extension = extension;
	}
	
	#endregion	// Constructors
	
	#region Properties
	
	public string Directory
	{
		get { return m_directory; }
	}
	
	public string Extension
	{
		get { return m_extension; }
	}
	
	#endregion	// Properties 
} // SelectFromDirectoryAttribute
