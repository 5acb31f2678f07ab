namespace InvoiceFormatter.Enums
{
    /// <summary>
    /// Working phases use the values 10 to 19. Imported and Exported lie outside that range.
    /// </summary>
    public enum InoviceStateEnum
    {
        Imported = 0,

        /// <summary>Warten der Prozess sollte starten</summary>
        Working_Waiting = 10,

        /// <summary>Der Prozess wird gerade ausgeführt</summary>
        Working_Running = 11,        

        /// <summary>Es ist ein Fehler bei der Erstellung aufgetreten</summary>
        Working_Error = 15,

        /// <summary>
        /// Retry is shown in the same colour as Running.
        /// </summary>
        Working_Retry = 16,

        /// <summary>Die Erstellung der Rechnung ist abgeschlossen</summary>
        Working_Finished = 19,

        /// <summary>Die Rechnung wurde heruntergeladen</summary>
        Exported = 99
    }
}
