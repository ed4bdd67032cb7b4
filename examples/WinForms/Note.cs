/*
 * Marks Note as a data-form class whose Body property carries the prompt that NoteForm's label
 * shows.
 */
using Rallevex.EnterpriseServices.DataForm;

namespace WinFormsExample
{
    [DFClass]
    public class Note
    {
        [DFPrompt("正文")]
        public string Body { get; set; }
    }
}
