namespace SelviZo {
    /// <summary>
    /// Used by the client to specify delegate methods for handling the completion of an output.
    /// </summary>
    public delegate bool OutputComplete(SelviZo.OutputStatus Out);
}
