/*
 * Builds a WPF editor for a device's SPI registers and drives them through an FPGA on a board
 * reached with the HadBoard API. Each register is shown as a hex TextBox and each named bit field
 * as a CheckBox, LongUpDown or ComboBox; BitSlice objects copy bits between the two, and
 * AddressBlock keeps both sides in step behind a re-entrance lock. Register changes bubble from
 * AddressBlock through MemoryMap to MainWindow.RegisterWrite, which sends them to the device by
 * loading FPGA registers 0x07 to 0x0B and triggering a transfer. Read, Write (a script file sent
 * in batches of 64 with optional waits), Reset and the tuning sequence all work by setting
 * Register values and letting that chain do the hardware writes. EventLock stops control-change
 * events that the code itself causes from being handled as user edits.
 */
using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using HadBoardApi;
using Xceed.Wpf.Toolkit.Primitives;

namespace AD9864_74SpiGui
{

  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Holds log messages written while no log window exists; ShowLogWindow replays them into a new
    /// window and then clears the list.
    /// </summary>
    private List<LogWindow.LogMessage> m_log_buffer = new List<LogWindow.LogMessage>();

    /// <summary>
    /// Largest number of register writes Write sends in one FPGA batch; it also matches the 64 flag
    /// bits in FPGA registers 0x90 to 0x97 that initialize_spi_write_delay uses, one bit per write.
    /// </summary>
    private const int FPGA_SPI_BUFFER_SIZE = 64;
    /// <summary>
    /// Used only by BitSlice.GetValue, whose bit loop runs over 2 * 8 = 16 positions, the full
    /// width of the ushort values it works on.
    /// </summary>
    private const int FPGA_REGISTER_WIDTH = 8;

    /// <summary>
    /// Carries the Register whose new Value must be sent to the device; AddressBlock raises it,
    /// MemoryMap forwards it, and MainWindow.RegisterWrite consumes it.
    /// </summary>
    public class RegisterWriteEventArgs : EventArgs
    {
      public Register m_register;

      public RegisterWriteEventArgs(Register r)
      {
        m_register = r;
      }
    };

    /// <summary>
    /// Built once in the constructor from this window's controls; every lookup helper, Read, Reset
    /// and the UI handlers search its AddressBlocks in order.
    /// </summary>
    private MemoryMap m_memory_map;
    private LogWindow m_log_window;
    private SettingsWindow m_settings_window;

    /// <summary>
    /// Passed unchanged to SpiInitInterface each time Connect opens the board's SPI interface.
    /// </summary>
    private HadBoardApi.HadSpiParameters m_spi_parameters = new HadBoardApi.HadSpiParameters(1, 0, 1);

    /// <summary>
    /// Number of writes in the current batch; FpgaOperationCountInit loads it minus one into FPGA
    /// register 0x0B. It is zero outside Write.
    /// </summary>
    private int m_register_write_count;
    /// <summary>
    /// True only while Write sends a batch; FpgaRegisterWrite and FpgaRegisterRead then skip their
    /// own count setup because initialize_multiple_writes has already done it for the batch.
    /// </summary>
    private bool m_multiple_writes;

    /**************************************************************************/
    /* UI Object Container Hierarchy                                          */
    /**************************************************************************/

    public class ValueChangedEventArgs : EventArgs { }
    public delegate void ValueChangedHandler(object obj, ValueChangedEventArgs e);
    public delegate void RegisterWriteHandler(object obj, RegisterWriteEventArgs e);

    /// <summary>
    /// One 8-bit device register bound to a hex TextBox. Its Value changes only through the two
    /// SetValue overloads, which keep Value, PreviousValue and the TextBox in step and raise
    /// ValueChangedEvent so an AddressBlock can update fields and send the write.
    /// </summary>
    public class Register
    {
      public Register(
          byte address,
          TextBox control,
          byte value = 0)
      {
        Address = address;
        DefaultValue = value;
        UiControl = control;
        // Runs before any handler is attached, so the starting value reaches no AddressBlock;
        // setting the TextBox text still raises TextChanged, which the window ignores while
        // EventLock is set.
        SetValue(value);
      }

      public event ValueChangedHandler ValueChangedEvent;
      public byte Address { get; private set; }
      public byte DefaultValue { get; private set; }
      public byte PreviousValue { get; private set; }
      public byte Value { get; private set; }
      public TextBox UiControl { get; private set; }

      /// <summary>
      /// Sets the value from code (Reset, Read, Write, tuning). Writing the TextBox happens before
      /// the event is raised, so listeners see the control already showing the new value.
      /// </summary>
      public void SetValue(byte value)
      {
        this.PreviousValue = this.Value;
        this.Value = value;
        // Uses "{0:X}" with no width, so 0x04 shows as "4" and 0xFF as "FF".
        UiControl.Text = String.Format("{0:X}", Value);
        this.OnValueChanged(new ValueChangedEventArgs());
      }

      /// <summary>
      /// Reads a user edit from the TextBox. Only text made of hex digits changes Value and raises
      /// the event; anything else, including an empty box, leaves Value as it was.
      /// </summary>
      public void SetValue()
      {
        // Only allow hex;
        if (IsHex(UiControl.Text))
        {
          this.PreviousValue = this.Value;
          this.Value = Convert.ToByte(UiControl.Text, 16);
          this.OnValueChanged(new ValueChangedEventArgs());
        }

        // Keep Cursor Position Stable
        int start = UiControl.SelectionStart;
        // Rewriting the text puts back the last accepted value, so invalid input is undone and
        // case is normalized, for example "ff" becomes "FF"; the saved caret index is then
        // restored.
        UiControl.Text = String.Format("{0:X}", Value);
        UiControl.Select(start, 0);
      }

      /// <summary>
      /// Shows red italic text while the register differs from the default given to its
      /// constructor, and normal black text when it matches.
      /// </summary>
      public void UpdateUi()
      {
        if (this.Value != this.DefaultValue)
        {
          UiControl.FontStyle = System.Windows.FontStyles.Italic;
          UiControl.Foreground = Brushes.Red;
        }
        else
        {
          UiControl.FontStyle = System.Windows.FontStyles.Normal;
          UiControl.Foreground = Brushes.Black;
        }
      }

      protected virtual void OnValueChanged(ValueChangedEventArgs args)
      {
        if (ValueChangedEvent != null)
        {
          ValueChangedEvent(this, args);
        }
      }

      /// <summary>
      /// Counts the characters first so an empty string returns false; otherwise every character
      /// must be 0-9, a-f or A-F. A "0x" prefix fails because of the 'x'.
      /// </summary>
      private bool IsHex(IEnumerable<char> chars)
      {
        // empty string isn't hex
        if (chars.Count() == 0)
        {
          return false;
        }

        foreach (char c in chars)
        {
          if (!((c >= '0' && c <= '9') ||
                (c >= 'a' && c <= 'f') ||
                (c >= 'A' && c <= 'F')))
          {
            return false;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Links a run of Width bits in a Register to a run of the same length in a BitField.
    /// RegisterOffset and BitFieldOffset are the highest bit of each run, so the run covers
    /// offset-Width+1 through offset on each side. One field may have several slices, one per
    /// register it spans.
    /// </summary>
    private class BitSlice
    {
      public BitSlice(
          Register register, byte roffset,
          BitField bitfield, ushort boffset,
          byte width = 0)
      {
        this.Register = register;
        this.BitField = bitfield;
        this.RegisterOffset = roffset;
        this.BitFieldOffset = boffset;
        // With no width given, the field width modulo 8 is used, so fields of width 1 to 7 that
        // fit in a single register need no explicit width, while split fields pass the width of
        // each piece.
        if (width == 0)
        {
          this.Width = Convert.ToByte(bitfield.Width % 8);
        }
        else
        {
          this.Width = width;
        }
      }

      public Register Register { get; private set; }
      public byte RegisterOffset { get; private set; }
      public BitField BitField { get; private set; }
      public ushort BitFieldOffset { get; private set; }
      public byte Width { get; private set; }

      /// <summary>
      /// Register to field direction: copies the register's bits into the field's bits, keeps the
      /// field's other bits, then restyles both controls against their defaults.
      /// </summary>
      public void UpdateBitFieldValue()
      {
        this.BitField.SetValue(GetValue(
              this.RegisterOffset, this.BitFieldOffset,
              this.Register.Value, this.BitField.Value));
        this.BitField.UpdateUi();
        this.Register.UpdateUi();
      }

      /// <summary>
      /// Field to register direction: copies the field's bits into the register's bits, keeps the
      /// register's other bits, and stores the result through Register.SetValue so the TextBox
      /// updates too.
      /// </summary>
      public void UpdateRegisterValue()
      {
        this.Register.SetValue(Convert.ToByte(GetValue(
              this.BitFieldOffset, this.RegisterOffset,
              this.BitField.Value, this.Register.Value)));
        this.BitField.UpdateUi();
        this.Register.UpdateUi();
      }

      /// <summary>
      /// Copies the bits soffset-Width+1 through soffset of svalue onto the bits toffset-Width+1
      /// through toffset of tvalue and returns tvalue with all other bits unchanged. Example: the
      /// 15-bit AGCG field 0x1234 with the slice (register offset 6, field offset 14, width 7): the
      /// mask keeps field bits 8 to 14 (0x1200), a shift right by 8 gives 0x12, and register bits 0
      /// to 6 are set to it while bit 7 is kept. Convert.ToUInt16 throws if an offset is less than
      /// Width-1, so every offset must be at least Width-1.
      /// </summary>
      private ushort GetValue(ushort soffset, ushort toffset, ushort svalue, ushort tvalue)
      {
        // Mask Unchanged Bits in Source Register
        ushort start = Convert.ToUInt16(soffset - this.Width + 1);
        // Lowest target bit to change; bits below it and above toffset in tvalue are left
        // untouched.
        ushort tstart = Convert.ToUInt16(toffset - this.Width + 1);
        ushort tmask = 0;
        for (ushort i = start; i <= soffset; i++)
        {
          tmask = Convert.ToUInt16(tmask | (1 << i));
        }
        ushort sbits = Convert.ToUInt16(svalue & tmask);

        // Double Shift to Apply Relative Offset to Target Register
        for (ushort i = soffset; i < toffset; i++)
        {
          // This loop and the one after it shift the masked bits by the difference between the
          // offsets, left when the target run sits higher and right when it sits lower; at most
          // one of the two loops runs.
          sbits = Convert.ToUInt16(sbits << 1);
        }
        for (ushort i = toffset; i < soffset; i++)
        {
          sbits = Convert.ToUInt16(sbits >> 1);
        }

        // Update Target Register Value
        for (byte i = 0; i < 2 * FPGA_REGISTER_WIDTH; i++)
        {
          // Bits above toffset lie outside the target run, so the scan stops there.
          if (i > toffset)
          {
            break;
          }

          // Inside the run each target bit is set or cleared to match the shifted source bit, so
          // zeros are copied as well as ones.
          if (i >= tstart)
          {
            if ((sbits & (1 << i)) != 0)
            {
              tvalue = Convert.ToUInt16(tvalue | (1 << i));
            }
            else
            {
              tvalue = Convert.ToUInt16(tvalue & ~(1 << i));
            }
          }
        }

        return tvalue;
      }
    }

    /// <summary>
    /// A named field of Width bits shown by one control. The value is a ushort, so a field can be
    /// at most 16 bits wide. Like Register, its two SetValue overloads raise ValueChangedEvent for
    /// the owning AddressBlock.
    /// </summary>
    private class BitField
    {
      public event ValueChangedHandler ValueChangedEvent;

      public BitField(string name, ushort width, Control control)
      {
        this.Name = name;
        this.Width = width;
        this.UiControl = control;

        /* Constrain LongUpDown */
        if (this.UiControl is Xceed.Wpf.Toolkit.LongUpDown)
        {
          var ctrl = this.UiControl as Xceed.Wpf.Toolkit.LongUpDown;
          ctrl.Minimum = 0;
          // The spin box is limited to what Width bits can hold, for example width 4 gives 0 to 15
          // and width 14 gives 0 to 16383.
          ctrl.Maximum = Convert.ToInt64(Math.Pow(2, width) - 1);
        }
      }

      public string Name { get; private set; }
      public ushort Width { get; private set; }
      public Control UiControl { get; private set; }
      public ushort Value { get; private set; }
      public ushort DefaultValue { get; private set; }

      /// <summary>
      /// Called by Reset after the registers are set to their defaults, so a field's default is
      /// whatever value its registers gave it; the styling rule matches UpdateUi.
      /// </summary>
      public void SetDefaultValue(ushort value)
      {
        this.DefaultValue = value;
        if (this.Value != this.DefaultValue)
        {
          UiControl.FontStyle = System.Windows.FontStyles.Italic;
          UiControl.Foreground = Brushes.Red;
        }
        else
        {
          UiControl.FontStyle = System.Windows.FontStyles.Normal;
          UiControl.Foreground = Brushes.Black;
        }
      }

      /// <summary>
      /// Sets the value from code and pushes it into whichever of the three control types is bound;
      /// a CheckBox is ticked for any non-zero value.
      /// </summary>
      public void SetValue(ushort value)
      {
        this.Value = value;
        if (this.UiControl is CheckBox)
        {
          var ctrl = this.UiControl as CheckBox;
          if (this.Value == 0)
          {
            ctrl.IsChecked = false;
          }
          else
          {
            ctrl.IsChecked = true;
          }
        }
        else if (this.UiControl is Xceed.Wpf.Toolkit.LongUpDown)
        {
          var ctrl = this.UiControl as Xceed.Wpf.Toolkit.LongUpDown;
          ctrl.Value = this.Value;
        }
        else if (this.UiControl is ComboBox)
        {
          var ctrl = this.UiControl as ComboBox;
          // A ComboBox field stores its value as the selected index, so the order of the items
          // must match the encoding of the field.
          ctrl.SelectedIndex = this.Value;
        }
        this.OnValueChanged(new ValueChangedEventArgs());
      }

      /// <summary>
      /// Reads a user change back from the control; a CheckBox in the indeterminate state counts as
      /// 0.
      /// </summary>
      public void SetValue()
      {
        if (this.UiControl is CheckBox)
        {
          var ctrl = this.UiControl as CheckBox;
          if (ctrl.IsChecked == true)
          {
            this.Value = 1;
          }
          else
          {
            this.Value = 0;
          }
        }
        else if (this.UiControl is Xceed.Wpf.Toolkit.LongUpDown)
        {
          var ctrl = this.UiControl as Xceed.Wpf.Toolkit.LongUpDown;
          // LongUpDown.Value is a nullable long; Convert.ToUInt16 turns a cleared (null) box into
          // 0.
          Value = Convert.ToUInt16(ctrl.Value);
        }
        else if (this.UiControl is ComboBox)
        {
          var ctrl = this.UiControl as ComboBox;
          Value = (ushort)ctrl.SelectedIndex;
        }
        this.OnValueChanged(new ValueChangedEventArgs());
      }

      public void UpdateUi()
      {
        if (Value != DefaultValue)
        {
          UiControl.FontStyle = System.Windows.FontStyles.Italic;
          UiControl.Foreground = Brushes.Red;
        }
        else
        {
          UiControl.FontStyle = System.Windows.FontStyles.Normal;
          UiControl.Foreground = Brushes.Black;
        }
      }

      protected virtual void OnValueChanged(ValueChangedEventArgs e)
      {
        if (ValueChangedEvent != null)
        {
          ValueChangedEvent(this, e);
        }
      }
    }

    /// <summary>
    /// Groups registers, fields and the slices linking them, and turns any value change inside the
    /// group into slice updates plus RegisterWriteEvent for each register that must go to the
    /// device.
    /// </summary>
    private class AddressBlock
    {
      public event RegisterWriteHandler RegisterWriteEvent;

      public AddressBlock(string title)
      {
        this.Title = title;
        this.BitFields = new List<BitField>();
        this.BitSlices = new List<BitSlice>();
        this.Registers = new List<Register>();
        ValueLocked = false;
      }

      public string Title {get;set;}

      public void AddBitField(BitField bitfield)
      {
        this.BitFields.Add(bitfield);
        // Subscribing here routes the field's changes into ValueChanged; fields added any other
        // way would not update their registers.
        bitfield.ValueChangedEvent += new ValueChangedHandler(ValueChanged);
      }

      public void AddRegister(Register register)
      {
        this.Registers.Add(register);
        register.ValueChangedEvent += new ValueChangedHandler(ValueChanged);
      }

      /// <summary>
      /// Slices raise no events, so they only need to be listed for the two Update methods to scan.
      /// </summary>
      public void AddBitSlice(BitSlice bitslice)
      {
        this.BitSlices.Add(bitslice);
      }

      public List<BitField> BitFields { get; private set; }
      public List<BitSlice> BitSlices { get; private set; }
      public List<Register> Registers { get; private set; }

      protected virtual void OnRegisterWrite(RegisterWriteEventArgs e)
      {
        if (RegisterWriteEvent != null)
        {
          RegisterWriteEvent(this, e);
        }
      }

      /// <summary>
      /// Entry point for every field or register change in the block. Updating one side calls
      /// SetValue on the other, which raises ValueChanged again; ValueLocked makes that nested call
      /// return at once, so each user change runs one pass. The finally block clears the lock even
      /// if a slice update throws.
      /// </summary>
      protected virtual void ValueChanged(object sender, ValueChangedEventArgs e)
      {
        if (ValueLocked)
        {
          return;
        }
        else
        {
          ValueLocked = true;
          try
          {
            if (sender is BitField)
            {
              UpdateRegisterValues(sender as BitField);
            }
            else if (sender is Register)
            {
              UpdateBitFieldValues(sender as Register);
            }
          }
          finally
          {
            ValueLocked = false;
          }
        }
      }

      /* UpdateBitFieldValues should only be called by an associated register */
      private void UpdateBitFieldValues(Register r)
      {
        // A register with no slices in this block, such as the test or tuning registers, has no
        // slice to restyle it, so it is restyled directly; it is still sent to the device below.
        bool noBitSlice = true;
        foreach (BitSlice bm in BitSlices)
        {
          if (bm.Register == r)
          {
            bm.UpdateBitFieldValue();
            noBitSlice = false;
          }
        }
        if (noBitSlice)
        {
          r.UpdateUi();
        }
        // A register change is always sent to the device, whether or not any field was updated.
        OnRegisterWrite(new RegisterWriteEventArgs(r));
      }

      /* UpdateRegisterValues should only be called by an associated bitfield */
      private void UpdateRegisterValues(BitField bf)
      {
        // A field split over two registers updates both, and each register is written once, in the
        // order its slices were added, after all slices have been applied.
        List<Register> uilist = new List<Register>();
        foreach (BitSlice bm in BitSlices)
        {
          if (bm.BitField == bf)
          {
            if (!uilist.Contains(bm.Register))
            {
              uilist.Add(bm.Register);
            }
            bm.UpdateRegisterValue();
          }
        }

        foreach (Register r in uilist)
        {
          OnRegisterWrite(new RegisterWriteEventArgs(r));
        }
      }

      /// <summary>
      /// Re-entrance guard for ValueChanged; it is per block, so blocks do not block one another.
      /// </summary>
      private bool ValueLocked { get; set; }
    }

    /// <summary>
    /// Builds every AddressBlock from the window's controls and merges their RegisterWriteEvents
    /// into one event for MainWindow. The order of the create calls is the order Read and Reset
    /// walk the registers and the order address lookups search them.
    /// </summary>
    private class MemoryMap
    {
      public event RegisterWriteHandler RegisterWriteEvent;

      public MemoryMap(MainWindow mw)
      {
        this.AddressBlocks = new List<AddressBlock>();
        this.AddressBlocks.Add(createPowerControls(mw));
        this.AddressBlocks.Add(createAgc(mw));
        this.AddressBlocks.Add(createDecimationFactor(mw));
        this.AddressBlocks.Add(createLoSynthesizer(mw));
        this.AddressBlocks.Add(createClockSynthesizer(mw));
        this.AddressBlocks.Add(createSsiControl(mw));
        this.AddressBlocks.Add(createAdcTuning(mw));
        this.AddressBlocks.Add(createTestRegisters(mw));

        // Subscribed for every block, so MainWindow only has to handle this one event.
        foreach (AddressBlock ab in AddressBlocks)
        {
          ab.RegisterWriteEvent += new RegisterWriteHandler(RegisterWrite);
        }
      }

      public List<AddressBlock> AddressBlocks { get; set; }

      /// <summary>
      /// Forwards a block's write request with the MemoryMap as sender; with no subscriber, as
      /// during Reset at start-up, the request is dropped.
      /// </summary>
      protected virtual void RegisterWrite(object sender, RegisterWriteEventArgs args)
      {
        if (RegisterWriteEvent != null)
        {
          RegisterWriteEvent(this, args);
        }
      }

      /// <summary>
      /// In each call below, new BitSlice(register, registerBit, field, fieldBit, width) places the
      /// field bits fieldBit-width+1 through fieldBit onto register bits registerBit-width+1
      /// through registerBit.
      /// </summary>
      private AddressBlock createPowerControls(MainWindow mw)
      {
        var ab = new AddressBlock("Power Control Registers");

        // 0x00: Power Control Register 1
        var r0x00 = new Register(0x00, mw.reg0x00, 0xFF);
        ab.AddRegister(r0x00);
        var f0_8 = new BitField("REF", 1, mw.enableReferencesStandBy);
        ab.AddBitField(f0_8);
        // A 1-bit field: field bit 0 maps to register 0x00 bit 7. Register 0x00 starts at 0xFF, so
        // all these standby boxes start ticked.
        ab.AddBitSlice(new BitSlice(r0x00, 7, f0_8, 0));
        var f0_7 = new BitField("LO", 1, mw.enableLoSynthesizerStandBy);
        ab.AddBitField(f0_7);
        ab.AddBitSlice(new BitSlice(r0x00, 6, f0_7, 0));
        var f0_6 = new BitField("CKO", 1, mw.enableClockOscillatorBiasStandBy);
        ab.AddBitField(f0_6);
        ab.AddBitSlice(new BitSlice(r0x00, 5, f0_6, 0));
        var f0_5 = new BitField("CK", 1, mw.enableClockSynthesizerStandBy);
        ab.AddBitField(f0_5);
        ab.AddBitSlice(new BitSlice(r0x00, 4, f0_5, 0));
        var f0_4 = new BitField("GC", 1, mw.enableGainControlStandBy);
        ab.AddBitField(f0_4);
        ab.AddBitSlice(new BitSlice(r0x00, 3, f0_4, 0));
        var f0_3 = new BitField("LNAMX", 1, mw.enableLnaMixerStandBy);
        ab.AddBitField(f0_3);
        ab.AddBitSlice(new BitSlice(r0x00, 2, f0_3, 0));
        var f0_1 = new BitField("ADC", 1, mw.enableAdcStandBy);
        ab.AddBitField(f0_1);
        ab.AddBitSlice(new BitSlice(r0x00, 0, f0_1, 0));

        // 0x01: Power Control Register 2
        var r0x01 = new Register(0x01, mw.reg0x01);
        ab.AddRegister(r0x01);
        var f1_7d1 = new BitField("LNAB", 2, mw.lnaBiasCurrent);
        ab.AddBitField(f1_7d1);
        // Width defaults to 2 % 8 = 2, so field bits 1 and 0 map to register 0x01 bits 7 and 6.
        ab.AddBitSlice(new BitSlice(r0x01, 7, f1_7d1, 1));
        var f1_5d2 = new BitField("MIXB", 2, mw.mixerBiasCurrent);
        ab.AddBitField(f1_5d2);
        ab.AddBitSlice(new BitSlice(r0x01, 5, f1_5d2, 1));
        var f1_3d2 = new BitField("CKOB", 2, mw.clockOscillatorBiasCurrent);
        ab.AddBitField(f1_3d2);
        ab.AddBitSlice(new BitSlice(r0x01, 3, f1_3d2, 1));

        return ab;
      }

      private AddressBlock createAgc(MainWindow mw)
      {
        var ab = new AddressBlock("AGC");

        // 0x03: AGC Register 1
        var r0x03 = new Register(0x03, mw.reg0x03);
        ab.AddRegister(r0x03);
        // 0x04: AGC Register 2
        var r0x04 = new Register(0x04, mw.reg0x04);
        ab.AddRegister(r0x04);
        var f3_7 = new BitField("ATTEN", 1, mw.enableAttenuation);
        ab.AddBitField(f3_7);
        ab.AddBitSlice(new BitSlice(r0x03, 7, f3_7, 0));
        var f3_6 = new BitField("AGCG", 15, mw.agcGain);
        ab.AddBitField(f3_6);
        // AGCG spans two registers: field bits 14 to 8 go to 0x03 bits 6 to 0 (bit 7 of 0x03 is
        // ATTEN), and field bits 7 to 0 fill 0x04.
        ab.AddBitSlice(new BitSlice(r0x03, 6, f3_6, 14, 7));
        ab.AddBitSlice(new BitSlice(r0x04, 7, f3_6, 7, 8));
        // 0x05: AGC Register 3
        var r0x05 = new Register(0x05, mw.reg0x05);
        ab.AddRegister(r0x05);
        var f5_7 = new BitField("AGCA", 4, mw.agcAttackBandwidth);
        ab.AddBitField(f5_7);
        ab.AddBitSlice(new BitSlice(r0x05, 7, f5_7, 3));
        var f5_3 = new BitField("AGCD", 4, mw.agcDecayTime);
        ab.AddBitField(f5_3);
        ab.AddBitSlice(new BitSlice(r0x05, 3, f5_3, 3));
        // 0x06: AGC Register 4
        var r0x06 = new Register(0x06, mw.reg0x06);
        ab.AddRegister(r0x06);
        var f6_7 = new BitField("AGCV", 1, mw.enableDigitalVgaIncrease);
        ab.AddBitField(f6_7);
        ab.AddBitSlice(new BitSlice(r0x06, 7, f6_7, 0));
        var f6_6d2 = new BitField("AGCO", 3, mw.agcOverloadUpdate);
        ab.AddBitField(f6_6d2);
        ab.AddBitSlice(new BitSlice(r0x06, 6, f6_6d2, 2));
        var f6_3 = new BitField("AGCF", 1, mw.enableFastAgc);
        ab.AddBitField(f6_3);
        ab.AddBitSlice(new BitSlice(r0x06, 3, f6_3, 0));
        var f6_2d2 = new BitField("AGCR", 3, mw.agcReferenceLevel);
        ab.AddBitField(f6_2d2);
        ab.AddBitSlice(new BitSlice(r0x06, 2, f6_2d2, 2));

        return ab;
      }

      private AddressBlock createDecimationFactor(MainWindow mw)
      {
        var ab = new AddressBlock("Decimation Factor");

        // 0x07: AGC Register 5
        var r0x07 = new Register(0x07, mw.reg0x07, 0x04);
        ab.AddRegister(r0x07);
        var f7d4 = new BitField("K", 1, mw.enableDecimationFactorK);
        ab.AddBitField(f7d4);
        // K sits at bit 4 and the 4-bit M field at bits 3 to 0 of register 0x07.
        ab.AddBitSlice(new BitSlice(r0x07, 4, f7d4, 0));
        var f7d3 = new BitField("M", 4, mw.decimationMFactor);
        ab.AddBitField(f7d3);
        ab.AddBitSlice(new BitSlice(r0x07, 3, f7d3, 3));

        return ab;
      }

      private AddressBlock createLoSynthesizer(MainWindow mw)
      {
        var ab = new AddressBlock("LO Synthesizer");

        // 0x08: LO Synthesizer Register 1
        var r0x08 = new Register(0x08, mw.reg0x08);
        ab.AddRegister(r0x08);
        // 0x09: LO Synthesizer Register 2
        var r0x09 = new Register(0x09, mw.reg0x09, 0x38);
        ab.AddRegister(r0x09);
        var f9a5 = new BitField("LOR", 14, mw.loReferenceFrequencyDivisor);
        ab.AddBitField(f9a5);
        // LOR: field bits 13 to 8 go to 0x08 bits 5 to 0 and field bits 7 to 0 fill 0x09.
        ab.AddBitSlice(new BitSlice(r0x08, 5, f9a5, 13, 6));
        ab.AddBitSlice(new BitSlice(r0x09, 7, f9a5, 7, 8));
        // 0x0A: LO Synthesizer Register 3
        var r0x0A = new Register(0x0A, mw.reg0x0A, 0x10);
        ab.AddRegister(r0x0A);
        // 0x0B: LO Synthesizer Register 4
        var r0x0B = new Register(0x0B, mw.reg0x0B, 0x1D);
        ab.AddRegister(r0x0B);
        var f10a7 = new BitField("LOA", 3, mw.loCounterA);
        ab.AddBitField(f10a7);
        ab.AddBitSlice(new BitSlice(r0x0A, 7, f10a7, 2));
        var f10 = new BitField("LOB", 13, mw.loCounterB);
        ab.AddBitField(f10);
        // LOB: field bits 12 to 8 go to 0x0A bits 4 to 0, below LOA in bits 7 to 5, and field bits
        // 7 to 0 fill 0x0B.
        ab.AddBitSlice(new BitSlice(r0x0A, 4, f10, 12, 5));
        ab.AddBitSlice(new BitSlice(r0x0B, 7, f10, 7, 8));
        // 0x0C: LO Synthesizer Register 5
        var r0x0C = new Register(0x0C, mw.reg0x0C, 0x03);
        ab.AddRegister(r0x0C);
        var f12a6 = new BitField("LOF", 1, mw.enableLoFastAcquire);
        ab.AddBitField(f12a6);
        ab.AddBitSlice(new BitSlice(r0x0C, 6, f12a6, 0));
        var f12a5 = new BitField("LOINV", 1, mw.enableLoInvertChargePump);
        ab.AddBitField(f12a5);
        ab.AddBitSlice(new BitSlice(r0x0C, 5, f12a5, 0));
        var f12a3 = new BitField("LOI", 3, mw.loChargePumpCurrent);
        ab.AddBitField(f12a3);
        ab.AddBitSlice(new BitSlice(r0x0C, 4, f12a3, 2));
        var f12a1 = new BitField("LOTM", 2, mw.loChargePumpControl);
        ab.AddBitField(f12a1);
        ab.AddBitSlice(new BitSlice(r0x0C, 1, f12a1, 1));
        // 0x0D: LO Fast Acquire LSB Register
        // 0x0E: LO Fast Acquire MSB Register
        var r0x0D = new Register(0x0D, mw.reg0x0D);
        var r0x0E = new Register(0x0E, mw.reg0x0E, 0x04);
        ab.AddRegister(r0x0D);
        ab.AddRegister(r0x0E);
        var f13d5 = new BitField("LOFA", 14, mw.loFastAcquireTime);
        ab.AddBitField(f13d5);
        ab.AddBitSlice(new BitSlice(r0x0D, 4, f13d5, 13, 5));
        ab.AddBitSlice(new BitSlice(r0x0E, 7, f13d5, 7, 8));

        return ab;
      }

      private AddressBlock createClockSynthesizer(MainWindow mw)
      {
        var ab = new AddressBlock("Clock Synthesizer");

        // 0x10: Clock Synthesizer Register 1
        var r0x10 = new Register(0x10, mw.reg0x10);
        ab.AddRegister(r0x10);
        // 0x11: Clock Synthesizer Register 2
        var r0x11 = new Register(0x11, mw.reg0x11, 0x38);
        ab.AddRegister(r0x11);
        var f17a5 = new BitField("CKR", 14, mw.clockReferenceFrequencyDivisor);
        // Replaces the 0 minimum set by the BitField constructor; the maximum equals the 14-bit
        // limit that constructor already set.
        mw.clockReferenceFrequencyDivisor.Minimum = 3;
        mw.clockReferenceFrequencyDivisor.Maximum = 16383;
        ab.AddBitField(f17a5);
        ab.AddBitSlice(new BitSlice(r0x10, 5, f17a5, 13, 6));
        ab.AddBitSlice(new BitSlice(r0x11, 7, f17a5, 7, 8));
        // 0x12: Clock Synthesizer Register 3
        var r0x12 = new Register(0x12, mw.reg0x12);
        ab.AddRegister(r0x12);
        // 0x13: Clock Synthesizer Register 4
        var r0x13 = new Register(0x13, mw.reg0x13, 0x3C);
        ab.AddRegister(r0x13);
        var f19a4 = new BitField("CKN", 13, mw.clockSynthesizedFrequencyDivisor);
        // Same pattern for the 13-bit CKN field: the lowest allowed value is raised to 3 and 8191
        // is the 13-bit maximum.
        mw.clockSynthesizedFrequencyDivisor.Minimum = 3;
        mw.clockSynthesizedFrequencyDivisor.Maximum = 8191;
        ab.AddBitField(f19a4);
        ab.AddBitSlice(new BitSlice(r0x12, 4, f19a4, 12, 5));
        ab.AddBitSlice(new BitSlice(r0x13, 7, f19a4, 7, 8));
        // 0x14: Clock Synthesizer Register 5
        var r0x14 = new Register(0x14, mw.reg0x14, 0x03);
        ab.AddRegister(r0x14);
        var f20a6 = new BitField("CKF", 1, mw.enableClockFastAcquire);
        ab.AddBitField(f20a6);
        ab.AddBitSlice(new BitSlice(r0x14, 6, f20a6, 0));
        var f20a5 = new BitField("CKINV", 1, mw.enableInvertClockChargePump);
        ab.AddBitField(f20a5);
        ab.AddBitSlice(new BitSlice(r0x14, 5, f20a5, 0));
        var f20a3 = new BitField("CKI", 3, mw.clockChargePumpCurrent);
        ab.AddBitField(f20a3);
        ab.AddBitSlice(new BitSlice(r0x14, 4, f20a3, 2));
        var f20a1 = new BitField("CKTM", 2, mw.clockChargePumpManualControl);
        ab.AddBitField(f20a1);
        ab.AddBitSlice(new BitSlice(r0x14, 1, f20a1, 1));
        // 0x15: Clock Fast Acquire LSB Register
        // 0x16: Clock Fast Acquire MSB Register
        var r0x15 = new Register(0x15, mw.reg0x15);
        var r0x16 = new Register(0x16, mw.reg0x16, 0x04);
        ab.AddRegister(r0x15);
        ab.AddRegister(r0x16);
        var f21d5 = new BitField("CKFA", 14, mw.clockFastAcquireTime);
        ab.AddBitField(f21d5);
        ab.AddBitSlice(new BitSlice(r0x15, 4, f21d5, 13, 5));
        ab.AddBitSlice(new BitSlice(r0x16, 7, f21d5, 7, 8));

        return ab;
      }

      private AddressBlock createSsiControl(MainWindow mw)
      {
        var ab = new AddressBlock("SSI Control");

        // 0x18: SSI Control Register 1 
        var r0x18 = new Register(0x18, mw.reg0x18, 0x12);
        ab.AddRegister(r0x18);
        var f24a7 = new BitField("AAGC", 1, mw.enableAlternateAgcDataBytes);
        ab.AddBitField(f24a7);
        ab.AddBitSlice(new BitSlice(r0x18, 7, f24a7, 0));
        var f24a6 = new BitField("EAGC", 1, mw.enableEmbedAgcData);
        ab.AddBitField(f24a6);
        ab.AddBitSlice(new BitSlice(r0x18, 6, f24a6, 0));
        var f24a5 = new BitField("EFS", 1, mw.enableEmbedFrameSync);
        ab.AddBitField(f24a5);
        ab.AddBitSlice(new BitSlice(r0x18, 5, f24a5, 0));
        var f24a4 = new BitField("SFST", 1, mw.enableTriStateFrameSync);
        ab.AddBitField(f24a4);
        ab.AddBitSlice(new BitSlice(r0x18, 4, f24a4, 0));
        var f24a3 = new BitField("SFSI", 1, mw.enableInvertFrameSync);
        ab.AddBitField(f24a3);
        ab.AddBitSlice(new BitSlice(r0x18, 3, f24a3, 0));
        var f24a2 = new BitField("SLFS", 1, mw.enableLateFrameSync);
        ab.AddBitField(f24a2);
        ab.AddBitSlice(new BitSlice(r0x18, 2, f24a2, 0));
        var f24a1 = new BitField("SCKT", 1, mw.enableTriStateClockOut);
        ab.AddBitField(f24a1);
        ab.AddBitSlice(new BitSlice(r0x18, 1, f24a1, 0));
        var f24a0 = new BitField("SCKI", 1, mw.enableInvertClockOut);
        ab.AddBitField(f24a0);
        ab.AddBitSlice(new BitSlice(r0x18, 0, f24a0, 0));
        // 0x19: SSI Control Register 2
        var r0x19 = new Register(0x19, mw.reg0x19, 0x07);
        ab.AddRegister(r0x19);
        var f25a7 = new BitField("4_SPI", 1, mw.enable4WireSpi);
        ab.AddBitField(f25a7);
        ab.AddBitSlice(new BitSlice(r0x19, 7, f25a7, 0));
        var f25a3 = new BitField("DW", 1, mw.dataWordWidth);
        ab.AddBitField(f25a3);
        ab.AddBitSlice(new BitSlice(r0x19, 3, f25a3, 0));
        var f25a2d1 = new BitField("DS", 3, mw.ssiCmosDriveStrength);
        ab.AddBitField(f25a2d1);
        ab.AddBitSlice(new BitSlice(r0x19, 2, f25a2d1, 2));
        // 0x1A: SSI Control Register 3
        var r0x1A = new Register(0x1A, mw.reg0x1A, 0x01);
        ab.AddRegister(r0x1A);
        var f26a4d3 = new BitField("SSIORD", 4, mw.outputBitRateDivisor);
        ab.AddBitField(f26a4d3);
        // The 4-bit SSIORD field fills bits 3 to 0 of 0x1A.
        ab.AddBitSlice(new BitSlice(r0x1A, 3, f26a4d3, 3));

        return ab;
      }

      private AddressBlock createAdcTuning(MainWindow mw)
      {
        // Register 0x1C holds the TUNE_RC bit at bit 0 and is the status register StartTuning
        // polls; 0x1D to 0x1F have no fields and are edited only as hex.
        var ab = new AddressBlock("ADC Tuning");

        // 0x1c: Clock Calibration Register
        var r0x1C = new Register(0x1C, mw.reg0x1C);
        ab.AddRegister(r0x1C);
        var f28a0 = new BitField("TUNE_RC", 1, mw.enableClockCalibration);
        ab.AddBitField(f28a0);
        ab.AddBitSlice(new BitSlice(r0x1C, 0, f28a0, 0));

        // 0x1d: DAC code for bias = 0
        // 0x1e: DAC code for x1.8 bias
        // 0x1f: ADC SSI DLL code
        ab.AddRegister(new Register(0x1D, mw.reg0x1D));
        ab.AddRegister(new Register(0x1E, mw.reg0x1E));
        ab.AddRegister(new Register(0x1F, mw.reg0x1F));

        return ab;
      }

      private AddressBlock createTestRegisters(MainWindow mw)
      {
        var ab = new AddressBlock("Test Registers");

        // 0x3F: SPI Test Register
        ab.AddRegister(new Register(0x3F, mw.reg0x3F));

        // 0x38: Test Register 1 (tuning)
        // 0x39: Test Register 2 (tuning)
        // 0x3E: Tuning Register
        ab.AddRegister(new Register(0x38, new TextBox()));
        ab.AddRegister(new Register(0x39, new TextBox()));
        ab.AddRegister(new Register(0x3E, new TextBox()));

        return ab;
      }
    } // class MemoryMap

    /// <summary>
    /// The order matters. EventLock stays set until the end so that control events raised by
    /// InitializeComponent, Reset and MemoryMap construction are ignored. Reset runs before
    /// RegisterWrite is subscribed, so loading the defaults does not write them to the device.
    /// Connect then selects the board and programs the FPGA.
    /// </summary>
    public MainWindow()
    {
      EventLock = true;
      InitializeComponent();

      this.Closing += new CancelEventHandler(Shutdown);

      if (Properties.Settings.Default.ShowLogWindow)
      {
        ShowLogWindow();
      }

      m_memory_map = new MemoryMap(this);

      // When the saved binary is empty or missing, the binary shipped in the Fpga folder next to
      // the executable is used if it exists; assigning FpgaBinary stores it in the settings.
      if ("" == Properties.Settings.Default.FpgaBinary ||
          !File.Exists(Properties.Settings.Default.FpgaBinary))
      {
        var path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Fpga\\ad9874_evalcz_05122015_1643.bin";
        if (File.Exists(path))
        {
          FpgaBinary = path;
        }
      }

      Reset();

      m_memory_map.RegisterWriteEvent += new RegisterWriteHandler(RegisterWrite);

      Connect();

      EventLock = false;
    }

    /// <summary>
    /// Set while code or a handler is running so that control events raised by that work are
    /// dropped instead of being read as user edits.
    /// </summary>
    private Boolean EventLock { get; set; }

    /// <summary>
    /// Backed by application settings, so the chosen path is kept between runs once Shutdown saves
    /// them.
    /// </summary>
    private String FpgaBinary
    {
      get
      {
        return Properties.Settings.Default.FpgaBinary;
      }
      set
      {
        Properties.Settings.Default.FpgaBinary = value;
      }
    }

    /// <summary>
    /// Path of the register script that Write reads, also kept in application settings.
    /// </summary>
    private String WriteFile
    {
      get
      {
        return Properties.Settings.Default.WriteFile;
      }
      set
      {
        Properties.Settings.Default.WriteFile = value;
      }
    }

    /* Ui Convenience Functions */

    private BitField GetBitFieldFromControl(Object sender)
    {
      // Matches by control instance; returns null when the control belongs to no field.
      foreach (var ab in m_memory_map.AddressBlocks)
      {
        foreach (var bf in ab.BitFields)
        {
          if (bf.UiControl == sender)
          {
            return bf;
          }
        }
      }
      return null;
    }

    private Register GetRegisterFromControl(object sender)
    {
      foreach (var ab in m_memory_map.AddressBlocks)
      {
        foreach (var r in ab.Registers)
        {
          if (r.UiControl == sender)
          {
            return r;
          }
        }
      }
      return null;
    }

    private Register GetRegisterFromAddress(byte address)
    {
      // Returns the first register with that address in block order, or null when none has it.
      foreach (var ab in m_memory_map.AddressBlocks)
      {
        foreach (var r in ab.Registers)
        {
          if (r.Address == address)
          {
            return r;
          }
        }
      }
      return null;
    }

    /**************************************************************************/
    /*                                                                        */
    /* Ui Convenience Functions                                               */
    /*                                                                        */
    /**************************************************************************/

    private void BitFieldValueChanged(Object sender)
    {
      // Finds the field bound to the control that raised the event and reads the new value from
      // it; the AddressBlock chain then updates registers and writes them.
      foreach (AddressBlock ab in m_memory_map.AddressBlocks)
      {
        foreach (BitField bf in ab.BitFields)
        {
          if (bf.UiControl == sender)
          {
            bf.SetValue();
            return;
          }
        }
      }
    }

    private void RegisterValueChanged(Object sender)
    {
      // Same lookup for a register TextBox; Register.SetValue() ignores text that is not hex.
      foreach (AddressBlock ab in m_memory_map.AddressBlocks)
      {
        foreach (Register r in ab.Registers)
        {
          if (r.UiControl == sender)
          {
            r.SetValue();
            return;
          }
        }
      }
    }

    private void StartTuning()
    {
      // The branch taken depends on the TUNE_RC CheckBox. Each SetValue below is sent to the
      // device through the AddressBlock chain because RegisterWrite stays subscribed, so the order
      // of the calls is the order of the SPI writes.
      Boolean clockCalibrationEnabled = this.enableClockCalibration.IsChecked == true;
      var rtune = GetRegisterFromAddress(0x3E);
      var rtest0 = GetRegisterFromAddress(0x38);
      var rtest1 = GetRegisterFromAddress(0x39);
      var rcal0 = GetRegisterFromAddress(0x00);
      var rcal1 = GetRegisterFromAddress(0x1C);

      // Hardware is checked first so the sequence never starts half way on a missing board or an
      // unprogrammed FPGA.
      string msg = IsFpgaReady();
      if (msg != null)
      {
        WriteError("Start Tuning Failure: Hardware Error \"" + msg + "\".");
        return;
      }

      if (clockCalibrationEnabled)
      {
        /* clock adjust */
        WriteLogHeading("Start Tuning", "");
        // Writes 0x3E, 0x38 and 0x39, then writes 0x00 and 0x1C, and writes 0x00 again with a
        // different value before waiting. The writes to 0x00 also update its standby CheckBoxes
        // through their slices.
        rtune.SetValue(0x47);

        rtest0.SetValue(0x01);
        rtest1.SetValue(0x0F);

        rcal0.SetValue(0x45);
        rcal1.SetValue(0x03);

        rcal0.SetValue(0x44);
        // Waits 6 ms before polling 0x1C; the retries below do not wait again.
        System.Threading.Thread.Sleep(6);
        for (int i = 0; i < 6; i++)
        {
          // Up to six reads of 0x1C. Because RegisterWrite is still subscribed, storing the read
          // value also writes it back to the device. A zero status ends the loop; a non-zero one
          // writes 0x00 and polls again; after the sixth non-zero status the error is logged and
          // the method returns without the restore writes below.
          rcal1.SetValue(FpgaRegisterRead(rcal1.Address));
          Byte status = rcal1.Value;

          if (status == 0x00)
          {
            /* Success */
            break;
          }
          else if (i == 5)
          {
            WriteError("Tuning Failed with non-zero status \"" + status + "\" reported in register 0x1C.");
            return;
          }
          else
          {
            rcal1.SetValue(0x00);
          }
        }

        // After a zero status the test and tuning registers are cleared and register 0x00 gets its
        // final value.
        rtest0.SetValue(0x00);
        rtune.SetValue(0x00);
        rcal0.SetValue(0x40);
      }
      else
      {
        /* full clock adjust */
        WriteLogHeading("Start Tuning", "");
        // Same sequence as above, but with different values written to register 0x00.
        rtune.SetValue(0x47);

        rtest0.SetValue(0x01);
        rtest1.SetValue(0x0F);

        rcal0.SetValue(0x75);
        rcal1.SetValue(0x03);

        rcal0.SetValue(0x74);
        System.Threading.Thread.Sleep(6);
        for (int i = 0; i < 6; i++)
        {
          rcal1.SetValue(FpgaRegisterRead(rcal1.Address));
          Byte status = rcal1.Value;

          if (status == 0x00)
          {
            /* Success */
            break;
          }
          else if (i == 5)
          {
            WriteError("Tuning Failed with non-zero status \"" + status + "\" reported in register 0x1C.");
            return;
          }
          else
          {
            rcal1.SetValue(0x00);
          }
        }

        rtest0.SetValue(0x00);
        rtune.SetValue(0x00);
        rcal0.SetValue(0x70);
      }
    }

    /**************************************************************************/
    /*                                                                        */
    /* FPGA Connectivity & API                                                */
    /*                                                                        */
    /**************************************************************************/

    private void Connect()
    {
      // Refreshes the board list on each call, so the Re-Connect button can pick up a board
      // plugged in later.
      WriteLogHeading("Connect", "");
      HadBoard.FindBoards();
      if (HadBoard.BoardCount > 0)
      {
        try
        {
          // When several boards are found, the last one listed is used.
          var brd = HadBoard.Boards.Last();
          HadBoard.SelectBoard(brd.InstanceID);
          brd.SpiInitInterface(0, m_spi_parameters);
          connectButton.Content = "Re-Connect";
          WriteInfo(new LogWindow.LogMessage("Board: " + brd.Name + "/" + brd.InstanceID));
          // The FPGA is programmed without a prompt; if no binary file exists, ProgramFpga returns
          // silently.
          ProgramFpga();
        }
        catch (HadBoardApi.HadBoardExceptions.HadBoardException e)
        {
          WriteError("Connect To Hardware Failed: Had Board Api Exception \"" + e.Message + "\".");
        }
        catch (Exception e)
        {
          WriteError("Connect To Hardware Failed: Uncaught Exception \"" + e.Message + "\".");
        }
      }
      else
      {
        WriteError("Connect To Hardware Failed: No Had Board USB devices found.");
      }
    }

    private void Read()
    {
      WriteLogHeading("Read Device", "Address\tValue\tOperation");
      string msg = IsFpgaReady();
      if (msg == null)
      {
        // Unsubscribing stops the values read back from being written to the device again. A new
        // delegate removes the old one because delegates compare equal by target and method.
        m_memory_map.RegisterWriteEvent -= new RegisterWriteHandler(RegisterWrite);
        try
        {
          foreach (var ab in m_memory_map.AddressBlocks)
          {
            foreach (var r in ab.Registers)
            {
              // Reads every register in block order, including the hidden test registers. An
              // exception stops the loop, so registers after the failing one keep their old
              // values.
              r.SetValue(FpgaRegisterRead(r.Address));
            }
          }
        }
        catch (HadBoardApi.HadBoardExceptions.HadBoardException e)
        {
          WriteError("Register Read Failure: Had Board Api Exception \"" + e.Message + "\".");
        }
        catch (Exception e)
        {
          WriteError("Register Read Failure: Uncaught Exception \"" + e.Message + "\".");
        }
        // Re-subscribed after either catch as well, so a failed read does not leave register
        // writes disabled.
        m_memory_map.RegisterWriteEvent += new RegisterWriteHandler(RegisterWrite);
      }
      else
      {
        WriteError("Register Read Failure: Hardware Error \"" + msg + "\".");
      }
    }

    private void Write()
    {
      // The script must exist before anything is sent; otherwise the settings dialog opens, and
      // the method gives up if it is cancelled.
      if (!File.Exists(WriteFile))
      {
        // automatically show settings window if file is not found
        if (!ShowSettingsWindow())
        {
          // show settings did not find a valid file, exit
          return;
        }
      }

      // Register and value pairs in file order; nothing is sent until the whole file has parsed,
      // so a bad Wait line aborts before any write.
      var buffer = new Queue<KeyValuePair<Register, Byte>>();
      // For each Wait line, the number of register lines before it. Example: a Wait after the
      // third register line records 3, which initialize_spi_write_delay turns into bit 2 of FPGA
      // register 0x90.
      var delay_registers = new List<int>();

      WriteLogHeading("Write File", "Address\tValue\tOperation");
      WriteInfo(new LogWindow.LogMessage("File: " + WriteFile));

      /* Read Data File */
      try
      {
        using (StreamReader sr = new StreamReader(WriteFile))
        {
          String line;
          Match m = null;
          int count = 0;
          uint prev_delay = 0;
          uint curr_delay = 0;
          while ((line = sr.ReadLine()) != null)
          {
            if (Regex.IsMatch(line, @"^\s*#"))
            {
              /* skip comments */
              continue;
            }
            else if ((m = Regex.Match(line, @"^\s*Wait\s+(\d+)")).Success)
            {
              // Every non-zero Wait value must be the same, because the FPGA gets a single delay
              // value; the last one read is the one used.
              prev_delay = curr_delay;
              curr_delay = Convert.ToUInt32(m.Groups[1].ToString());

              if (prev_delay != 0 && prev_delay != curr_delay)
              {
                WriteError("The delay between SPI writes need to be the same");
                return;
              }

              delay_registers.Add(count);
              continue;
            }
            else if ((m = Regex.Match(line, @"^\s*([0-9a-fA-F]+)\s+([0-9a-fA-F]+)$")).Success)
            {
              // Both hex groups must fit in a byte; a value such as 1FF makes Convert.ToByte
              // throw, and the outer catch ends the whole write.
              Byte address = Convert.ToByte(m.Groups[1].ToString(), 16);
              Byte value = Convert.ToByte(m.Groups[2].ToString(), 16);
              Register r = GetRegisterFromAddress(address);
              if (r == null)
              {
                // auto create register if not found
                WriteError("Register Not Found:" + FormatHex(address) + ". Creating new register.");
                // An unknown address gets a register with a hidden TextBox in the Test Registers
                // block, so later lookups find it and its writes go through the normal chain.
                r = new Register(address, new TextBox(), 0);
                foreach (var ab in m_memory_map.AddressBlocks)
                {
                  if (ab.Title == "Test Registers")
                  {
                    ab.AddRegister(r);
                  }
                }
              }
              count++;
              buffer.Enqueue(
                  new KeyValuePair<Register, Byte>(r, value)
                  );
            }
            else
            {
              WriteError("Ignoring line: " + line);
            }
          }

          // Splits the pairs into full batches of 64 plus a remainder. Example: 150 lines give
          // sets = 2 and remainder = 22, so two batches of 64 and one of 22 are sent.
          int remainder = buffer.Count % FPGA_SPI_BUFFER_SIZE;
          int sets = buffer.Count / FPGA_SPI_BUFFER_SIZE;

          for (int outer = 0; outer < sets; outer++)
          {
            int inner = FPGA_SPI_BUFFER_SIZE;

            // Set before initialize_multiple_writes so FpgaOperationCountInit loads 63 into 0x0B,
            // and the flag stops each single write from redoing that setup.
            m_register_write_count = FPGA_SPI_BUFFER_SIZE;
            m_multiple_writes = true;

            // The delay flags are cleared for every batch before this batch's Wait positions are
            // set, so flags from an earlier batch do not carry over.
            reset_spi_write_delay_registers();
            initialize_multiple_writes();
            initialize_spi_write_delay(outer, FPGA_SPI_BUFFER_SIZE, delay_registers, curr_delay);

            while (inner > 0)
            {
              var kvp = buffer.Dequeue();
              // Each SetValue raises the register's event, and the AddressBlock chain sends the
              // write through RegisterWrite; that handler logs errors instead of throwing, so a
              // failed write does not stop the batch.
              kvp.Key.SetValue(kvp.Value);
              inner--;
            }
          }

          // The remainder batch still runs when the remainder is 0; the count register is then set
          // to 0 and no writes follow.
          m_register_write_count = remainder;
          m_multiple_writes = true;

          reset_spi_write_delay_registers();
          initialize_multiple_writes();
          initialize_spi_write_delay(sets, remainder, delay_registers, curr_delay);

          {
            int inner = remainder;
            while (inner > 0)
            {
              var kvp = buffer.Dequeue();
              kvp.Key.SetValue(kvp.Value);
              inner--;
            }
          }
        }
      }
      catch (Exception e)
      {
        WriteError("Write File Failed: " + e.Message);
      }
      finally
      {
        // Always restores single-write mode so later UI edits set up their own transfers.
        m_multiple_writes = false;
        m_register_write_count = 0;
      }
    }

    /// <summary>
    /// Sets every register to its constructor default, which updates the fields through the slices,
    /// then takes each field's resulting value as its default. When RegisterWrite is subscribed, as
    /// after start-up, every default is also written to the device.
    /// </summary>
    private void Reset(Boolean writelog = false)
    {
      if (writelog)
      {
        WriteLogHeading("Reset", "Address\tValue\tOperation");
      }
      foreach (AddressBlock ab in m_memory_map.AddressBlocks)
      {
        foreach (Register r in ab.Registers)
        {
          r.SetValue(r.DefaultValue);
        }

        foreach (BitField f in ab.BitFields)
        {
          f.SetDefaultValue(f.Value);
        }
      }
    }

    private void ProgramFpga(bool prompt = false)
    {
      if (!File.Exists(FpgaBinary))
      {
        // Without a prompt, a missing binary quietly skips programming; with one, the settings
        // dialog opens and the method stops if it is cancelled or the chosen file still does not
        // exist.
        if (!prompt || !ShowSettingsWindow() || !File.Exists(FpgaBinary))
        {
          return;
        }
      }

      WriteLogHeading("Program Fpga", "");
      // Depends on a board having been selected by Connect.
      if (HadBoard.Board != null)
      {
        try
        {
          HadBoard.Board.ConfigureFpga(FpgaBinary);
          WriteInfo(new LogWindow.LogMessage("Binary: " + FpgaBinary));
        }
        catch (HadBoardApi.HadBoardExceptions.HadBoardException e)
        {
          WriteError("Program Fpga Failed: Had Board Api Exception \"" + e.Message + "\".");
        }
        catch (Exception e)
        {
          WriteError("Program Fpga Failed: Uncaught Exception \"" + e.Message + "\".");
        }
      }
      else
      {
        WriteError("Program Fpga Failed: No Had Board USB devices found.");
      }
    }

    /**************************************************************************/
    /* Window Control                                                         */
    /**************************************************************************/

    private void Shutdown(object sender, CancelEventArgs e)
    {
      // Closes the child windows with the main window and saves settings, so paths chosen during
      // the session are kept.
      if (m_log_window != null)
      {
        m_log_window.Close();
      }

      if (m_settings_window != null)
      {
        m_settings_window.Close();
      }
      Properties.Settings.Default.Save();
    }

    private void ShowLogWindow()
    {
      // The log window is created on first use and the buffered messages are replayed into it in
      // order.
      if (m_log_window == null)
      {
        m_log_window = new LogWindow();
        m_log_window.Closed += new EventHandler(this.LogWindowClosed);
        // Write Log Buffer to Log Window.
        foreach (LogWindow.LogMessage msg in m_log_buffer)
        {
          m_log_window.WriteLog(msg);
        }
        // Cleared once replayed, so nothing is shown twice; LogWindowClosed sets the field to null
        // again and new messages are buffered until the next open.
        m_log_buffer.Clear();
      }

      if (m_log_window.IsVisible == false)
      {
        m_log_window.Show();
      }

      if (m_log_window.WindowState == WindowState.Minimized)
      {
        m_log_window.WindowState = WindowState.Normal;
      }

      m_log_window.Activate();
      m_log_window.Focus();
    }

    private Boolean ShowSettingsWindow()
    {
      if (m_settings_window == null)
      {
        m_settings_window = new SettingsWindow();
        m_settings_window.Closed += new EventHandler(this.SettingsWindowClosed);
      }

      // ShowDialog blocks until the dialog closes; a true result is taken to mean new settings, so
      // the FPGA is reprogrammed with the current binary.
      Boolean retval = (Boolean)m_settings_window.ShowDialog();

      if (retval)
      {
        ProgramFpga();
      }

      return retval;
    }

    /**************************************************************************/
    /*                                                                        */
    /* Logging Convenience Functions                                          */
    /*                                                                        */
    /**************************************************************************/

    private string FormatHex(byte b)
    {
      // Pads to two digits and adds a prefix, for example 5 becomes "0x05" and 0xB8 becomes
      // "0xB8".
      var tmp = String.Format("{0:X}", b);
      if (tmp.Length == 1)
      {
        tmp = "0" + tmp;
      }
      return "0x" + tmp;
    }

    private void WriteLogHeading(string operation, string header = "")
    {
      // The operation name is logged in bold, followed by an optional italic column header.
      LogWindow.LogMessage log = new LogWindow.LogMessage(operation);
      log.FontWeight = FontWeights.Bold;
      WriteInfo(log);

      if ("" != header)
      {
        log = new LogWindow.LogMessage(header);
        log.FontStyle = FontStyles.Italic;
        WriteInfo(log);
      }
    }

    private void WriteInfo(LogWindow.LogMessage msg)
    {
      // Messages are buffered while no log window is open, so start-up messages logged before the
      // window exists are not lost.
      if (m_log_window == null)
      {
        m_log_buffer.Add(msg);
      }
      else
      {
        m_log_window.WriteLog(msg);
      }
    }

    private void WriteItalic(LogWindow.LogMessage msg)
    {
      // Used for the low-level FPGA register traffic, so it stands apart from the bold device
      // reads and writes.
      msg.FontStyle = FontStyles.Italic;
      msg.FontWeight = FontWeights.Light;
      if (m_log_window == null)
      {
        m_log_buffer.Add(msg);
      }
      else
      {
        m_log_window.WriteLog(msg);
      }
    }

    private void WriteError(string s)
    {
      // Errors are logged in red and never thrown, so callers continue after logging.
      LogWindow.LogMessage msg = new LogWindow.LogMessage(s);
      msg.Foreground = Brushes.Red;
      WriteInfo(msg);
    }

    /* Convenience Function to Check FPGA Connectivity */
    private string IsFpgaReady()
    {
      // Returns null when SPI operations can proceed, otherwise the reason. Boards with
      // HasSdpInterface need a configured FPGA; other boards only need to report a non-empty
      // firmware version.
      if (HadBoard.Board != null)
      {
        if (HadBoard.Board.HasSdpInterface)
        {
          if (HadBoard.Board.IsFpgaConfigured)
          {
            return null;
          }
          else
          {
            return string.Format("The FPGA needs to be programmed on {0} platform for SPI operations.", HadBoard.Board.Name);
          }
        }
        else
        {
          if ("" != HadBoard.Board.GetFirmwareVersion())
          {
            return null;
          }
        }
      }
      return "No Had Board USB devices found.";
    }

    /// <summary>
    /// FPGA registers used by Write: 0x90 to 0x97 hold one flag bit per write in a batch (8
    /// registers times 8 bits = 64 writes) and 0x98 to 0x9B hold the delay value, low byte first.
    /// </summary>
    private enum fpga_registers
    {
      SPI_REG_90 = 0x90,
      SPI_REG_91 = 0x91,
      SPI_REG_92 = 0x92,
      SPI_REG_93 = 0x93,
      SPI_REG_94 = 0x94,
      SPI_REG_95 = 0x95,
      SPI_REG_96 = 0x96,
      SPI_REG_97 = 0x97,
      SPI_REG_98 = 0x98,
      SPI_REG_99 = 0x99,
      SPI_REG_9A = 0x9A,
      SPI_REG_9B = 0x9B,
    };

    private byte FpgaSpiInit()
    {
      // Reads FPGA register 0x07, clears bit 1, then sets or clears bit 0 to match the 4-wire SPI
      // CheckBox; the value written is returned so FpgaSpiTrigger can set bit 1 on top of it.
      byte fpga_0x07 = Convert.ToByte(HadBoard.Board.SpiRead(0x07) & 0xFFFD); // unassert BUS_SPEED, Read/Write trigger
      if (this.enable4WireSpi.IsChecked.Value)
      {
        fpga_0x07 = Convert.ToByte(fpga_0x07 | 0x0001);
      }
      else
      {
        fpga_0x07 = Convert.ToByte(fpga_0x07 & 0xFFFE);
      }
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x07) + "\t" + FormatHex(fpga_0x07) + "\tWrite"));
      HadBoard.Board.SpiWrite(0x07, fpga_0x07);

      return fpga_0x07;
    }

    private void FpgaSpiTrigger(byte fpga0x07)
    {
      // Sets bit 1 of the value FpgaSpiInit wrote to start the transfer; the next FpgaSpiInit
      // clears it again, so each operation writes the bit from cleared to set.
      fpga0x07 = Convert.ToByte(fpga0x07 | 0x0002);
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x07) + "\t" + FormatHex(fpga0x07) + "\tWrite"));
      HadBoard.Board.SpiWrite(0x07, fpga0x07);
    }

    private void FpgaReadWriteTrigger()
    {
      // Sets bit 2 of 0x07 by read-modify-write, keeping the other bits.
      byte fpga_0x07 = Convert.ToByte(HadBoard.Board.SpiRead(0x07) | 0x0004);
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x07) + "\t" + FormatHex(fpga_0x07) + "\tWrite"));
      HadBoard.Board.SpiWrite(0x07, fpga_0x07);
    }

    private void FpgaReadWriteTriggerDeassert()
    {
      // Clears bit 2 of 0x07 again; initialize_multiple_writes and the single-write paths call it
      // after the count has been loaded.
      byte fpga_0x07 = Convert.ToByte(HadBoard.Board.SpiRead(0x07) & 0xFFFB);
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x07) + "\t" + FormatHex(fpga_0x07) + "\tWrite"));
      HadBoard.Board.SpiWrite(0x07, fpga_0x07);
    }

    private void FpgaOperationCountInit()
    {
      // Loads the number of writes minus one: a batch of 64 gives 63, a remainder of 22 gives 21,
      // and a single write (count 0) gives 0.
      int set_size = (m_register_write_count != 0) ? m_register_write_count - 1 : 0;
      Byte fpga_0x0B = Convert.ToByte(set_size);
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x0B) + "\t" + FormatHex(fpga_0x0B) + "\tWrite"));
      HadBoard.Board.SpiWrite(0x0B, fpga_0x0B);
    }

    private void initialize_multiple_writes()
    {
      // The count register is loaded between raising and lowering bit 2 of 0x07, once per batch.
      FpgaSpiInit();
      FpgaReadWriteTrigger();
      FpgaOperationCountInit();
      FpgaReadWriteTriggerDeassert();
    }

    private void reset_spi_write_delay_registers()
    {
      // Writes zero to all twelve registers 0x90 to 0x9B, clearing both the flags and the delay.
      foreach (fpga_registers reg in Enum.GetValues(typeof(fpga_registers)))
      {
        HadBoard.Board.SpiWrite((short)reg, 0x00);
      }
    }

    private void initialize_spi_write_delay(int set, int size, List<int> delay_registers, UInt32 delay)
    {
      // With no Wait lines or a zero delay, the flags and delay stay as
      // reset_spi_write_delay_registers left them.
      if (delay_registers.Count == 0 || delay == 0)
      {
        return;
      }

      // Index of the first write in this batch; Wait positions are counted over the whole file, so
      // the batch offset is taken away from each one.
      int base_ndx = set * FPGA_SPI_BUFFER_SIZE;
      Byte data;

      foreach (var ndx in delay_registers)
      {
        // Keeps only Wait positions falling after writes 1 through size of this batch; a Wait
        // before any register line records 0 and matches no batch.
        if (Enumerable.Contains(Enumerable.Range(base_ndx + 1, size), ndx))
        {
          // Write number n of the batch (1-based) maps to flag bit n-1. Example: position 70 in
          // the second batch (base 64) gives 5, so register 0x90, bit 5; position 20 in the first
          // batch gives 19, so register 0x92, bit 3.
          var preg = (ndx - base_ndx - 1) / 8;
          var poffset = (ndx - base_ndx - 1) % 8;

          // preg is at most 7 because a batch holds at most 64 writes, so the case values cover
          // 0x90 to 0x97.
          switch ((int)fpga_registers.SPI_REG_90 | preg)
          {
            case ((int)fpga_registers.SPI_REG_90):
              // ORs into the value read back, so several Wait positions in the same register all
              // keep their bits.
              data = Convert.ToByte(HadBoard.Board.SpiRead((int)fpga_registers.SPI_REG_90) | (1 << poffset));
              WriteItalic(new LogWindow.LogMessage(FormatHex((int)fpga_registers.SPI_REG_90) + "\t" + FormatHex(data) + "\tWrite"));
              HadBoard.Board.SpiWrite((int)fpga_registers.SPI_REG_90, data);
              break;
            case ((int)fpga_registers.SPI_REG_91):
              data = Convert.ToByte(HadBoard.Board.SpiRead((int)fpga_registers.SPI_REG_91) | (1 << poffset));
              WriteItalic(new LogWindow.LogMessage(FormatHex((int)fpga_registers.SPI_REG_91) + "\t" + FormatHex(data) + "\tWrite"));
              HadBoard.Board.SpiWrite((int)fpga_registers.SPI_REG_91, data);
              break;
            case ((int)fpga_registers.SPI_REG_92):
              data = Convert.ToByte(HadBoard.Board.SpiRead((int)fpga_registers.SPI_REG_92) | (1 << poffset));
              WriteItalic(new LogWindow.LogMessage(FormatHex((int)fpga_registers.SPI_REG_92) + "\t" + FormatHex(data) + "\tWrite"));
              HadBoard.Board.SpiWrite((int)fpga_registers.SPI_REG_92, data);
              break;
            case ((int)fpga_registers.SPI_REG_93):
              data = Convert.ToByte(HadBoard.Board.SpiRead((int)fpga_registers.SPI_REG_93) | (1 << poffset));
              WriteItalic(new LogWindow.LogMessage(FormatHex((int)fpga_registers.SPI_REG_93) + "\t" + FormatHex(data) + "\tWrite"));
              HadBoard.Board.SpiWrite((int)fpga_registers.SPI_REG_93, data);
              break;
            case ((int)fpga_registers.SPI_REG_94):
              data = Convert.ToByte(HadBoard.Board.SpiRead((int)fpga_registers.SPI_REG_94) | (1 << poffset));
              WriteItalic(new LogWindow.LogMessage(FormatHex((int)fpga_registers.SPI_REG_94) + "\t" + FormatHex(data) + "\tWrite"));
              HadBoard.Board.SpiWrite((int)fpga_registers.SPI_REG_94, data);
              break;
            case ((int)fpga_registers.SPI_REG_95):
              data = Convert.ToByte(HadBoard.Board.SpiRead((int)fpga_registers.SPI_REG_95) | (1 << poffset));
              WriteItalic(new LogWindow.LogMessage(FormatHex((int)fpga_registers.SPI_REG_95) + "\t" + FormatHex(data) + "\tWrite"));
              HadBoard.Board.SpiWrite((int)fpga_registers.SPI_REG_95, data);
              break;
            case ((int)fpga_registers.SPI_REG_96):
              data = Convert.ToByte(HadBoard.Board.SpiRead((int)fpga_registers.SPI_REG_96) | (1 << poffset));
              WriteItalic(new LogWindow.LogMessage(FormatHex((int)fpga_registers.SPI_REG_96) + "\t" + FormatHex(data) + "\tWrite"));
              HadBoard.Board.SpiWrite((int)fpga_registers.SPI_REG_96, data);
              break;
            case ((int)fpga_registers.SPI_REG_97):
              data = Convert.ToByte(HadBoard.Board.SpiRead((int)fpga_registers.SPI_REG_97) | (1 << poffset));
              WriteItalic(new LogWindow.LogMessage(FormatHex((int)fpga_registers.SPI_REG_97) + "\t" + FormatHex(data) + "\tWrite"));
              HadBoard.Board.SpiWrite((int)fpga_registers.SPI_REG_97, data);
              break;
          }
        }
      }

      // The delay value is multiplied by 100 / 5 = 20; for example, Wait 50 gives 1000 = 0x3E8.
      var delay_time = (UInt64)((delay / 5.0) * Math.Pow(10, 2));
      for (int i = 0, reg = (int)fpga_registers.SPI_REG_98; reg <= (int)fpga_registers.SPI_REG_9B; reg++, i++)
      {
        // Splits the 64-bit value into bytes, low byte first, over 0x98 to 0x9B: 1000 gives 0xE8,
        // 0x03, 0x00, 0x00.
        data = (Byte)((delay_time >> (i * 8)) & (0xFF));
        WriteItalic(new LogWindow.LogMessage(FormatHex((byte)reg) + "\t" + FormatHex(data) + "\tWrite"));
        HadBoard.Board.SpiWrite((short)reg, data);
      }
    }

    private Byte FpgaRegisterRead(Byte address)
    {
      // Every read first writes device register 0x3A directly through FpgaRegisterWrite, with 0x00
      // for 4-wire SPI and 0x08 otherwise; this bypasses the Register objects, so the 0x3A TextBox
      // is not updated.
      if (this.enable4WireSpi.IsChecked.Value)
      {
        WriteItalic(new LogWindow.LogMessage("0x3A" + "\t0x00" + "\tWrite"));
        FpgaRegisterWrite(0x3A, 0x00);
      }
      else
      {
        WriteItalic(new LogWindow.LogMessage("0x3A" + "\t0x01" + "\tWrite"));
        FpgaRegisterWrite(0x3A, 0x08);
      }
      // During a batch the count setup is skipped; otherwise each read loads its own count of 0.
      Byte fpga_0x07 = FpgaSpiInit();
      if (!m_multiple_writes)
      {
        FpgaReadWriteTrigger();
        FpgaOperationCountInit();
        FpgaReadWriteTriggerDeassert();
      }

      /* Write DUT Read Address to FPGA Register */
      Byte fpga_0x08 = Convert.ToByte((address << 1) | 0x80);
      // The device address is shifted left one place and bit 7 is set to mark a read. Example:
      // 0x1C gives 0x38 | 0x80 = 0xB8; the highest address used here, 0x3F, gives 0xFE.
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x08) + "\t" + FormatHex(fpga_0x08) + "\tWrite"));
      HadBoard.Board.SpiWrite(0x08, fpga_0x08);

      /* Trigger Read Operation */
      FpgaSpiTrigger(fpga_0x07);

      /* Read DUT Read Result from FPGA Register */
      Byte fpga_0x0A = HadBoard.Board.SpiRead(0x0A);

      /* Log Result */
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x0A) + "\t" + FormatHex(fpga_0x0A) + "\tRead"));
      // The FPGA-level read is logged in italics first, then the device-level result in bold blue.
      LogWindow.LogMessage log = new LogWindow.LogMessage(FormatHex(address) + "\t" + FormatHex(fpga_0x0A) + "\tDUT Read");
      log.FontWeight = FontWeights.Bold;
      log.Foreground = Brushes.Blue;
      WriteInfo(log);

      return fpga_0x0A;
    }

    private void FpgaRegisterWrite(Byte address, Byte data)
    {
      // Sends one device write: mode and count setup, the shifted address in FPGA register 0x08,
      // the data in 0x09, then the trigger. During a Write batch only the per-batch count setup is
      // skipped.
      Byte fpga_0x07 = FpgaSpiInit();
      if (!m_multiple_writes)
      {
        FpgaReadWriteTrigger();
        FpgaOperationCountInit();
        FpgaReadWriteTriggerDeassert();
      }

      /* Write DUT Write Address to FPGA Register */
      Byte fpga_0x08 = Convert.ToByte(address << 1 & ~0x80);
      // The shift and clear mark a write; for example 0x1C becomes 0x38, with bit 7 clear.
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x08) + "\t" + FormatHex(fpga_0x08) + "\tWrite"));
      HadBoard.Board.SpiWrite(0x08, fpga_0x08);

      /* Write DUT Write Data to FPGA Register */
      WriteItalic(new LogWindow.LogMessage(FormatHex(0x09) + "\t" + FormatHex(data) + "\tWrite"));
      // The data byte is sent to the FPGA unchanged.
      HadBoard.Board.SpiWrite(0x09, data);

      /* Trigger Write Operation */
      FpgaSpiTrigger(fpga_0x07);

      /* Log Result */
      LogWindow.LogMessage log = new LogWindow.LogMessage(FormatHex(address) + "\t" + FormatHex(data) + "\tDUT Write");
      log.FontWeight = FontWeights.Bold;
      log.Foreground = Brushes.Blue;
      WriteInfo(log);
    }

    protected virtual void RegisterWrite(object sender, RegisterWriteEventArgs args)
    {
      // Handler for every write the MemoryMap raises; readiness is checked on each write and
      // failures are logged per register instead of thrown, so one failure does not stop later
      // writes.
      string msg = IsFpgaReady();
      if (msg == null)
      {
        try
        {
          // Sends the register's current Value, which is already set by the time the event fires.
          FpgaRegisterWrite(args.m_register.Address, args.m_register.Value);
        }
        catch (HadBoardApi.HadBoardExceptions.HadBoardException e)
        {
          WriteError("Register " + FormatHex(args.m_register.Address) + " Write Failure: Had Board Api Exception \"" + e.Message + "\".");
        }
        catch (Exception e)
        {
          WriteError("Register " + FormatHex(args.m_register.Address) + " Write Failure: Uncaught Exception \"" + e.Message + "\".");
        }
      }
      else
      {
        WriteError("Register " + FormatHex(args.m_register.Address) + " Write Failure: Connection Error \"" + msg + "\".");
      }
    }

    /* Register Ui Event Handlers */
    private void CheckBoxClicked(object sender, RoutedEventArgs e)
    {
      // Skipped while EventLock is set, for example when code ticks the box through
      // BitField.SetValue, so only user clicks are read back into the field.
      if (EventLock)
      {
        return;
      }
      else
      {
        EventLock = true;
        BitFieldValueChanged(sender);
        EventLock = false;
      }
    }

    /// <summary>
    /// The same guard for spin boxes, whose ValueChanged also fires when code assigns
    /// LongUpDown.Value.
    /// </summary>
    private void SpinBoxValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      if (EventLock)
      {
        return;
      }
      else
      {
        EventLock = true;
        BitFieldValueChanged(sender);
        EventLock = false;
      }
    }

    /// <summary>
    /// The same guard for combo boxes, whose SelectionChanged also fires when code assigns
    /// SelectedIndex.
    /// </summary>
    private void ComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (EventLock)
      {
        return;
      }
      else
      {
        EventLock = true;
        BitFieldValueChanged(sender);
        EventLock = false;
      }
    }

    /// <summary>
    /// Register.SetValue rewrites the TextBox, which raises TextChanged again; the lock drops that
    /// nested event so the user's edit is parsed once.
    /// </summary>
    private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      if (EventLock)
      {
        return;
      }
      else
      {
        EventLock = true;
        RegisterValueChanged(sender);
        EventLock = false;
      }
    }

    /// <summary>
    /// EventLock is held for the whole command, so the many control updates made by Read, Write,
    /// Reset or tuning are not handled as user edits; hardware writes still go out through the
    /// MemoryMap event, which does not check this lock.
    /// </summary>
    private void ButtonClicked(object sender, RoutedEventArgs e)
    {
      if (EventLock)
      {
        return;
      }
      else
      {
        EventLock = true;
        if (sender == this.startTuningButton)
        {
          StartTuning();
        }
        else if (sender == this.readButton)
        {
          Read();
        }
        else if (sender == this.writeButton)
        {
          Write();
        }
        else if (sender == this.resetButton)
        {
          Reset(true);
        }
        else if (sender == this.connectButton)
        {
          Connect();
        }
        else if (sender == this.showLogWindowButton)
        {
          ShowLogWindow();
        }
        else if (sender == this.programFpgaButton)
        {
          ProgramFpga(true);
        }
        EventLock = false;
      }
    }

    private void TextBoxGotFocus(object sender, RoutedEventArgs e)
    {
      var tb = sender as TextBox;
      // Selecting all the text on focus lets a new hex value replace the old one in a single
      // typing step.
      tb.SelectAll();
    }

    private void LogWindowClosed(object sender, EventArgs e)
    {
      // Clearing the reference makes later log messages go to the buffer and makes ShowLogWindow
      // create a new window.
      m_log_window = null;
    }

    private void RegisterLabelMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      Label label = sender as Label;
      // The label's content must be the register address in hex; that register alone is read back.
      Register reg = GetRegisterFromAddress(Convert.ToByte(label.Content.ToString(), 16));
      string msg = IsFpgaReady();
      if (msg != null)
      {
        WriteError("Register Read Failure: Hardware Error \"" + msg + "\".");
        return;
      }
      // As in Read, the write event is detached so the value read back is not written to the
      // device again.
      m_memory_map.RegisterWriteEvent -= new RegisterWriteHandler(RegisterWrite);
      reg.SetValue(FpgaRegisterRead(reg.Address));
      m_memory_map.RegisterWriteEvent += new RegisterWriteHandler(RegisterWrite);
    }

    private void ShowLogClicked(object sender, RoutedEventArgs e)
    {
      ShowLogWindow();
    }

    private void SettingsWindowClosed(object sender, EventArgs e)
    {
      // Clearing the reference makes the next ShowSettingsWindow create a new dialog.
      m_settings_window = null;
    }

    private void ShowSettingsClicked(object sender, RoutedEventArgs e)
    {
      ShowSettingsWindow();
    }

    private void ExitApplication(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }

}
