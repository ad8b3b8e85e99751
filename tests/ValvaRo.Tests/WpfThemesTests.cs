using System.Collections.Generic;
using Pellenex.Wpf.Themes.Common;
using Xunit;

namespace ValvaRo.Tests
{
    public class WpfThemesTests
    {
        [Fact]
        public void RelayCommandAsksItsPredicateWithTheParameterAndRunsWithIt()
        {
            var ran = new List<object>();
            var command = new RelayCommand<object>(ran.Add, p => "ok".Equals(p));

            Assert.True(command.CanExecute("ok"));
            Assert.False(command.CanExecute("other"));
            Assert.True(new RelayCommand<object>(ran.Add).CanExecute(null));

            command.Execute("ok");
            Assert.Equal(new object[] { "ok" }, ran);
        }
    }
}
