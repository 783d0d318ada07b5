namespace B
{
    /// <summary>Gives the text of a file a page refers to (its scripts, its linked content), by path.</summary>
    public delegate string EngineCallback(string path);
}
