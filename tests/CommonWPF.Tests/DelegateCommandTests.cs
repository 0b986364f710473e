using CommonWPF.Commands;
using Xunit;

namespace CommonWPF.Tests
{
    public class DelegateCommandTests
    {
        [Fact]
        public void CanExecuteComesFirstAndAParameterOfAnotherTypeIsRefused()
        {
            string ran = null;
            int raised = 0;
            var command = new DelegateCommand<string>(s => s.Length > 1, s => ran = s);
            command.CanExecuteChanged += (s, e) => raised++;

            Assert.Equal((true, false), (command.CanExecute("ab"), command.CanExecute("a")));
            // WPF asks before the CommandParameter is bound.
            Assert.Equal((false, false), (command.CanExecute(null), command.CanExecute(5)));
            command.Execute(5);
            Assert.Null(ran);
            command.Execute("ab");
            Assert.Equal("ab", ran);
            command.RaiseCanExecuteChanged(this, null);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void AnObjectCommandTakesNullAndAMissingDelegateDoesNothing()
        {
            bool ran = false;
            var command = new DelegateCommand<object>(o => ran = o == null);

            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.True(ran);
            new DelegateCommand<object>(null).Execute(null);
        }
    }
}
