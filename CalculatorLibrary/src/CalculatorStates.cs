/*
 * Five plain data holders for a calculator's working state: the current and answer values, display
 * and history text, pending function strings and flags for the last key pressed. Each type has a
 * full constructor that copies every argument into the property of the same name, and an empty
 * constructor that leaves the defaults. The basic, tax and scientific types hold double values,
 * and the tax type adds a TaxString. The two programmer types hold signed or unsigned 64-bit
 * integers, have no DisplayString, and add a WordLength that neither constructor sets. None of
 * them validate anything.
 */
using System;

namespace CalculatorLibrary
{
    /// <summary>
    /// State for the basic calculator, with double values; it stores its inputs and computes
    /// nothing.
    /// </summary>
    public class BasicState
    {
        /// <summary>
        /// Arguments are assigned by position, and the five trailing bools share a type, so passing
        /// them in the wrong order still compiles but sets the wrong flags.
        /// </summary>
        public BasicState(double number, double answer, String displayString, String historyString, String updateHistory, String postFunction, String preFunction, bool newNumber, bool bracketJustPressed, bool equalsJustPressed, bool operationJustPressed, bool operationChanged)
        {
            Number = number;
            Answer = answer;
            DisplayString = displayString;
            HistoryString = historyString;
            UpdateHistory = updateHistory;
            PostFunction = postFunction;
            PreFunction = preFunction;
            NewNumber = newNumber;
            BracketJustPressed = bracketJustPressed;
            EqualsJustPressed = equalsJustPressed;
            OperationJustPressed = operationJustPressed;
            OperationChanged = operationChanged;
        }

        /// <summary>
        /// Leaves Number and Answer at 0, every string null and every flag false, so readers of the
        /// string properties must cope with null.
        /// </summary>
        public BasicState() { }

        public double Number { get; set; }
        public double Answer { get; set; }
        public String DisplayString { get; set; }
        public String HistoryString { get; set; }
        public String UpdateHistory { get; set; }
        public String PostFunction { get; set; }
        public String PreFunction { get; set; }
        public bool NewNumber { get; set; }
        public bool BracketJustPressed { get; set; }
        public bool EqualsJustPressed { get; set; }
        public bool OperationJustPressed { get; set; }
        public bool OperationChanged { get; set; }
    }


    /// <summary>
    /// Same members as BasicState plus TaxString; it is a separate class, not a subclass, so it
    /// cannot be used where a BasicState is expected.
    /// </summary>
    public class BasicStateTax
    {
        /// <summary>
        /// taxString sits between preFunction and newNumber, so argument lists copied from
        /// BasicState need that extra string inserted at that point.
        /// </summary>
        public BasicStateTax(double number, double answer, String displayString, String historyString, String updateHistory, String postFunction, String preFunction, String taxString, bool newNumber, bool bracketJustPressed, bool equalsJustPressed, bool operationJustPressed, bool operationChanged)
        {
            Number = number;
            Answer = answer;
            DisplayString = displayString;
            HistoryString = historyString;
            UpdateHistory = updateHistory;
            PostFunction = postFunction;
            PreFunction = preFunction;
            TaxString = taxString;
            NewNumber = newNumber;
            BracketJustPressed = bracketJustPressed;
            EqualsJustPressed = equalsJustPressed;
            OperationJustPressed = operationJustPressed;
            OperationChanged = operationChanged;
        }

        public BasicStateTax() { }

        public double Number { get; set; }
        public double Answer { get; set; }
        public String DisplayString { get; set; }
        public String HistoryString { get; set; }
        public String UpdateHistory { get; set; }
        public String PostFunction { get; set; }
        public String PreFunction { get; set; }
        /// <summary>
        /// Set only through this constructor or the setter; the empty constructor leaves it null.
        /// </summary>
        public String TaxString { get; set; }
        public bool NewNumber { get; set; }
        public bool BracketJustPressed { get; set; }
        public bool EqualsJustPressed { get; set; }
        public bool OperationJustPressed { get; set; }
        public bool OperationChanged { get; set; }
    }

    /// <summary>
    /// Holds the same members as BasicState but is an unrelated type, so a member added to one
    /// class does not appear in the other.
    /// </summary>
    public class ScientificState
    {
        public ScientificState(double number, double answer, String displayString, String historyString, String updateHistory, String postFunction, String preFunction, bool newNumber, bool bracketJustPressed, bool equalsJustPressed, bool operationJustPressed, bool operationChanged)
        {
            Number = number;
            Answer = answer;
            DisplayString = displayString;
            HistoryString = historyString;
            UpdateHistory = updateHistory;
            PostFunction = postFunction;
            PreFunction = preFunction;
            NewNumber = newNumber;
            BracketJustPressed = bracketJustPressed;
            EqualsJustPressed = equalsJustPressed;
            OperationJustPressed = operationJustPressed;
            OperationChanged = operationChanged;
        }

        public ScientificState() { }

        public double Number { get; set; }
        public double Answer { get; set; }
        public String DisplayString { get; set; }
        public String HistoryString { get; set; }
        public String UpdateHistory { get; set; }
        public String PostFunction { get; set; }
        public String PreFunction { get; set; }
        public bool NewNumber { get; set; }
        public bool BracketJustPressed { get; set; }
        public bool EqualsJustPressed { get; set; }
        public bool OperationJustPressed { get; set; }
        public bool OperationChanged { get; set; }
    }

    /// <summary>
    /// Programmer-mode state using Int64 values, so fractions cannot be held and results beyond the
    /// signed 64-bit range cannot be stored; there is no DisplayString.
    /// </summary>
    public class ProgrammerState
    {
        /// <summary>
        /// Takes no word length, so WordLength must be assigned after construction.
        /// </summary>
        public ProgrammerState(Int64 number, Int64 answer, String historyString, String updateHistory, String postFunction, String preFunction, bool newNumber, bool bracketJustPressed, bool equalsJustPressed, bool operationJustPressed, bool operationChanged)
        {
            Number = number;
            Answer = answer;
            HistoryString = historyString;
            UpdateHistory = updateHistory;
            PostFunction = postFunction;
            PreFunction = preFunction;
            NewNumber = newNumber;
            BracketJustPressed = bracketJustPressed;
            EqualsJustPressed = equalsJustPressed;
            OperationJustPressed = operationJustPressed;
            OperationChanged = operationChanged;
        }

        public ProgrammerState() { }

        public Int64 Number { get; set; }
        public Int64 Answer { get; set; }
        public String HistoryString { get; set; }
        public String UpdateHistory { get; set; }
        public String PostFunction { get; set; }
        public String PreFunction { get; set; }
        public bool NewNumber { get; set; }
        public bool BracketJustPressed { get; set; }
        public bool EqualsJustPressed { get; set; }
        public bool OperationJustPressed { get; set; }
        public bool OperationChanged { get; set; }
        /// <summary>
        /// Not set by either constructor, so it stays 0 until a caller assigns it.
        /// </summary>
        public int WordLength { get; set; }
    }

    /// <summary>
    /// Unsigned counterpart of ProgrammerState: Number and Answer range from 0 to UInt64.MaxValue
    /// and cannot be negative.
    /// </summary>
    public class UProgrammerState
    {
        public UProgrammerState(UInt64 number, UInt64 answer, String historyString, String updateHistory, String postFunction, String preFunction, bool newNumber, bool bracketJustPressed, bool equalsJustPressed, bool operationJustPressed, bool operationChanged)
        {
            Number = number;
            Answer = answer;
            HistoryString = historyString;
            UpdateHistory = updateHistory;
            PostFunction = postFunction;
            PreFunction = preFunction;
            NewNumber = newNumber;
            BracketJustPressed = bracketJustPressed;
            EqualsJustPressed = equalsJustPressed;
            OperationJustPressed = operationJustPressed;
            OperationChanged = operationChanged;
        }

        public UProgrammerState() { }

        public UInt64 Number { get; set; }
        public UInt64 Answer { get; set; }
        public String HistoryString { get; set; }
        public String UpdateHistory { get; set; }
        public String PostFunction { get; set; }
        public String PreFunction { get; set; }
        public bool NewNumber { get; set; }
        public bool BracketJustPressed { get; set; }
        public bool EqualsJustPressed { get; set; }
        public bool OperationJustPressed { get; set; }
        public bool OperationChanged { get; set; }
        /// <summary>
        /// Like ProgrammerState.WordLength, it defaults to 0 and no constructor sets it.
        /// </summary>
        public int WordLength { get; set; }
    }
}
