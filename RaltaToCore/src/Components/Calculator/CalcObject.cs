/*
 * Represents one expression token: either an operator character or a buffer of doubles evaluated
 * element by element, with Operator '\0' marking a value token. Converting a double yields a
 * pending scalar (ReadySet) that SetReadyValue later spreads across a caller-supplied buffer,
 * while converting a double[] wraps that array directly. Being a struct, every mutating method
 * changes only the copy it is called on.
 */
using System;

using System.Diagnostics;

namespace RaltaTo.Core.Components.Calculator {
    [DebuggerDisplay("{ToString()}")]
    public struct CalcObject {
        /// <summary>
        /// Scalar from the implicit double conversion, kept until SetReadyValue spreads it over a
        /// buffer.
        /// </summary>
        double ReadyValue;
        internal bool ReadySet;
        public double[] Value ;
        public char Operator;

        public CalcObject(char inputOperator) {
            this.Operator = inputOperator;
            this.Value = null;
            this.ReadyValue = 0.0;
            this.ReadySet = false;
        }

        public CalcObject(double[] attachData) {
            this.Value = attachData;
            this.Operator = '\0';
            this.ReadyValue = 0.0;
            this.ReadySet = false;
        }


        /// <summary>
        /// Parses the literal once and writes it into the first buffer slots of attachData, which
        /// becomes Value; e.g. "2.5" with buffer 4 fills [2.5, 2.5, 2.5, 2.5].
        /// </summary>
        public CalcObject(string inputValue, int buffer, double[] attachData) {
            double val = SharpDepend.Utils.Math.Parse.Double(inputValue);
            this.Value = attachData;
            for(int i=buffer-1;i>=0;i--){
                this.Value[i] = val;
            }
            this.Operator = '\0';
            this.ReadyValue = 0.0;
            this.ReadySet = false;
        }

        public static implicit operator CalcObject(double value) {
            return new CalcObject { ReadyValue = value, ReadySet = true };
        }

        /// <summary>
        /// Uses attachData as Value and fills every element with the pending scalar; the length
        /// comes from attachData, and ReadySet stays true.
        /// </summary>
        internal void SetReadyValue(int buffer, double[] attachData) {
            double[] val=CreateValue(buffer, attachData);
            for (int i = val.Length - 1; i >= 0; i--) {
                val[i] = this.ReadyValue;
            }
            this.ReadyValue = 0;
        }

        public static implicit operator CalcObject(double[] value) {
            return new CalcObject(value);
        }
        /// <summary>
        /// Copies into the existing Value array, which must already hold at least inputValue.Length
        /// elements.
        /// </summary>
        public void SetValue(double[] inputValue) {
            this.Operator = '\0';
            Array.Copy(inputValue, this.Value, inputValue.Length);
        }
        /// <summary>
        /// Shares the caller's array instead of copying it.
        /// </summary>
        public void AssignValue(double[] values) {
            this.Operator = '\0';
            this.Value = values;
        }

        public void SetValue(double[] inputValue,int offset,int length,double[] attachData) {
            this.Operator = '\0';
            this.Value = attachData;
            Array.Copy(inputValue, offset, this.Value, 0, length);
        }

        internal double[] CreateValue(int buffer, double[] attachData) {
            this.Operator = '\0';
            this.Value = attachData;
            return this.Value;
        }

        public void SetOperator(char inputOperator) {
            this.Operator = inputOperator;
        }

        /// <summary>
        /// Any non-zero operator counts, including the '_' marker the engine puts on consumed
        /// tokens.
        /// </summary>
        public bool IsOperator() {
            if (Operator == '\0') { return false; }

            return true;
        }

        public override string ToString() {
            if (Operator == '\0') {
                if (Value == null) {
                    return "INVALID";
                } else if (Value.Length == 0) {
                    return "EMPTY";
                } else if (Value.Length == 1) {
                    return Value[0].ToString();
                } else if (Value.Length == 2) {
                    return string.Format("{0}, {1}", Value[0], Value[1]);
                } else if (Value.Length == 3) {
                    return string.Format("{0}, {1}, {2}", Value[0], Value[1], Value[2]);
                } else {
                    return string.Format("{0}, {1}, {2}, ...", Value[0], Value[1], Value[2]);
                }
            } else {
                return Operator.ToString();
            }
        }
    }
}
