/*
 * Declares an internal delegate type for methods that take an AccRec array and return nothing.
 */
using System.Windows.Controls;
using System.Windows;
using Core.BaseBroker;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace Core.Setting 
{
    internal delegate void OnAcctListBack(AccRec[] accs); 
}
