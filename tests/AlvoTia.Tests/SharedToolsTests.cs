/*
 * Checks that SharedTools.AnalizarCodigoQrGS1 splits a GS1 code into Gtin, Vencimiento, Lote and
 * Serie, whether it is written with parentheses or run together, and that it returns null for a
 * broken code.
 */
using AlvoTia.Utils;
using Xunit;

namespace AlvoTia.Tests;

public class SharedToolsTests
{
    [Fact]
    public void AnalizarCodigoQrGS1_ReadsBothFormsAndRefusesABrokenCode()
    {
        var conParentesis = SharedTools.AnalizarCodigoQrGS1("(01)07796424002265(17)240731(10)e35432(21)345694");
        Assert.Equal(("07796424002265", "240731", "e35432", "345694"),
            (conParentesis.Gtin, conParentesis.Vencimiento, conParentesis.Lote, conParentesis.Serie));

        // The group separator ends the variable-length lot, so the 21 after it starts the serial.
        var conSeparador = SharedTools.AnalizarCodigoQrGS1("01077964240022651724073110e35432\u001D21345694");
        Assert.Equal(("07796424002265", "240731", "e35432", "345694"),
            (conSeparador.Gtin, conSeparador.Vencimiento, conSeparador.Lote, conSeparador.Serie));

        Assert.Null(SharedTools.AnalizarCodigoQrGS1("(0)"));
    }
}
