/*
 * Checks that a SpaceForm exposes its UISpace, DomainSpace and CommandManager. Custom state saved
 * when one form goes away must be read back by RestoreCustomState when the next form of the same
 * type is shown. A fresh GUID keeps the note from matching state left by an earlier run.
 */
using System;
using Rallevex.Utils.IO;
using Xunit;

namespace Rallevex.Tests.WinForms
{
    [Collection("WinForms")]
    public class SpaceFormTests
    {
        private sealed class NoteForm : TestForm
        {
            public string Note;

            protected override void SaveCustomState(RallevexBinaryWriter writer)
            {
                writer.Write(Note);
            }

            protected override void RestoreCustomState(RallevexBinaryReader reader)
            {
                Note = reader.ReadString();
            }
        }

        [Fact]
        public void AFormHasItsSpacesAndGetsItsStateBackWhenShownAgain()
        {
            string note = Guid.NewGuid().ToString();
            UI.Run(() =>
            {
                NoteForm first = new NoteForm();
                Assert.Same(first, first.Space["this"]);
                Assert.Same(first.Domain, first.Space.Domains);
                Assert.NotNull(first.Commands);
                first.Show();
                first.Note = note;
                first.Dispose();

                using (NoteForm second = new NoteForm())
                {
                    // State comes back on Show, not in the constructor, so the note is still null
                    // here.
                    Assert.Null(second.Note);
                    second.Show();
                    Assert.Equal(note, second.Note);
                    // Shown again in the same session, it keeps what was edited.
                    second.Note = "edited";
                    second.Hide();
                    second.Show();
                    Assert.Equal("edited", second.Note);
                }
            });
        }
    }
}
