// Improved singleton 
public class PersistentResultsDataStorage
{
    /// <summary>
    /// Device and input names, in the same order as the labels recorded on insight entries.
    /// </summary>
    public string[] devices = { "Laptop", "PC", "Tablet" };
    public string[] inputs = { "Mouse", "TouchPad", "Touch Screen" };

    /// <summary>
    /// Created by GetInstance on first use; after DestroyInstance the next GetInstance call builds
    /// a fresh object with the default lists.
    /// </summary>
    static PersistentResultsDataStorage Instance;
   
    public static PersistentResultsDataStorage GetInstance()
    {
        if(Instance == null)
        {
            Instance = new PersistentResultsDataStorage();
        }

        return Instance;
    }


    // Functions to retrieve what we need


    public ResultsStorage GetResults()
    {
        return null;
    }

    public static void DestroyInstance()
    {
        if (Instance != null)
        {
            Instance = null;
        }
    }
}
