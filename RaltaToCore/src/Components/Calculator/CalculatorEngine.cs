/*
 * Evaluates an infix expression over buffers of doubles element by element, so one call yields a
 * whole block of results. GetResults tokenizes Expression into CalcObjects, copies the tokens into
 * a working list and hands it to EvaluateRange, which collapses bracket groups and function calls
 * first, then applies ^, then * / %, then + and -. Each step marks consumed tokens with the
 * operator '_', sweeps them with clearCalcArray and moves the range's stop back by reference, so
 * nested calls and their callers agree on where a range ends. Parameters A to Z come from the
 * indexer; intermediate buffers come from a pool reset after each result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SoundEngine3.DataTypes;
using SharpDepend.Datatypes;


namespace RaltaTo.Core.Components.Calculator {
    public class CalculatorEngine {
        /// <summary>
        /// Working copy of the parsed tokens; evaluation marks and removes entries here, leaving
        /// CalcObjects intact for GetString.
        /// </summary>
        FastStructList<CalcObject> _calcObjects;
        FastStructList<CalcObject> _topBrackets;
        FastStructList<CalcObject> _toRemove;
        


        /// <summary>
        /// Zero-filled buffer used for any parameter letter with no assigned value, so an unset
        /// letter evaluates as 0 in every element.
        /// </summary>
        private double[] mNull;
        int BUFFER;

        public FastStructList<CalcObject> CalcObjects;

        /// <summary>
        /// Scratch for binary results; each result is copied out into a pooled array, so this one
        /// list is reused for every operation.
        /// </summary>
        FastStructList<double> subResult = new FastStructList<double>();

        StringBuilder buffer = new StringBuilder();

        /// <summary>
        /// Lookup by name; its keys also decide which characters the tokenizer splits off as
        /// function letters.
        /// </summary>
        Dictionary<string, BaseFunction> mFunctions = new Dictionary<string, BaseFunction>();

        /// <summary>
        /// Source of the buffers for literals, operator results and function outputs during one
        /// GetResults call.
        /// </summary>
        ArrayPool<double> mArrays = new ArrayPool<double>();

        /// <summary>
        /// Registers a function under its name and under the product of its character codes, the
        /// key GetFunction rebuilds from letter tokens; for "abs" that is 97 * 98 * 115 = 1093190.
        /// Long names overflow int and wrap in the default unchecked context, identically on both
        /// sides. Names with the same letters in any order give the same product, and
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        void AddFunction(BaseFunction function) {
            this.mFunctions.Add(function.Name, function);
            int c = 1;
            for (int i = 0; i < function.Name.Length; i++) {
                c *= function.Name[i];
            }
            this.Functions.Add(c, function);
        }

        Dictionary<int, BaseFunction> Functions = new Dictionary<int, BaseFunction>();

        void ResetLength(FastStructList<CalcObject> list, int bufferSize) {
            for (int i = list.Count - 1; i >= 0; i--) {
                list.SetLength(bufferSize);
            }
        }
        public CalculatorEngine(int bufferSize) {
            mNull = new double[bufferSize];
            this.BUFFER = bufferSize;

            CalcObjects = new FastStructList<CalcObject>();

            _calcObjects = new FastStructList<CalcObject>();
            _topBrackets = new FastStructList<CalcObject>();
            _toRemove = new FastStructList<CalcObject>();


            // The created handler allocates a new double array of the requested size; the clean-up
            // handler does nothing.
            mArrays.OnObjectCreated += new EventOnObjectsCreated<double[]>(MArrays_OnObjectCreated);
            mArrays.OnObjectCleanUp += new EventOnObjectCleanUp<double[]>(MArrays_OnObjectCleanUp);

            AddFunction(new Functions.FunctionAbs());
            AddFunction(new Functions.FunctionAcos());
            AddFunction(new Functions.FunctionAsin());
            AddFunction(new Functions.FunctionAtan());
            AddFunction(new Functions.FunctionAtanTwo());
            AddFunction(new Functions.FunctionCeiling());
            AddFunction(new Functions.FunctionCos());
            AddFunction(new Functions.FunctionCosh());
            AddFunction(new Functions.FunctionExp());
            AddFunction(new Functions.FunctionFloor());
            AddFunction(new Functions.FunctionIEEERemainder());
            AddFunction(new Functions.FunctionLog());
            AddFunction(new Functions.FunctionLog10());
            AddFunction(new Functions.FunctionMax());
            AddFunction(new Functions.FunctionMin());
            AddFunction(new Functions.FunctionPow());
            AddFunction(new Functions.FunctionRound());
            AddFunction(new Functions.FunctionSign());
            AddFunction(new Functions.FunctionSin());
            AddFunction(new Functions.FunctionSinh());
            AddFunction(new Functions.FunctionSqrt());
            AddFunction(new Functions.FunctionTan());
            AddFunction(new Functions.FunctionTanh());
            AddFunction(new Functions.FunctionTruncate());
            AddFunction(new Functions.FunctionIfThen());



            AddFunction(new Functions.FunctionFAcos());
        }

        void MArrays_OnObjectCleanUp(double[] objectToCleanUp) {
        }

        void MArrays_OnObjectCreated(ref double[] array, int arraySize) {
            array = new double[arraySize];
        }

        /// <summary>
        /// Re-tokenizes from scratch on every evaluation, so parameter assignments and Expression
        /// changes made between calls are picked up.
        /// </summary>
        private void SetString(string input) {


            CalcObjects.Clear();
            AddString(input);

        }

        void AddObject(CalcObject obj) {
            this.CalcObjects.Add(obj);
        }

        /// <summary>
        /// Assigning a value with no buffer and no pending scalar removes the variable. A pending
        /// scalar is spread into a buffer of its own before it is stored.
        /// </summary>
        public CalcObject this[char parameter] {
            // Throws KeyNotFoundException for a letter that was never assigned.
            get { return this.mParameters[parameter]; }
            set {
                // A default CalcObject, or a null double[] converted implicitly, lands here and
                // removes the letter.
                if (value.ReadySet == false && value.Value == null) {
                    if (this.mParameters.ContainsKey(parameter)) {
                        this.mParameters.Remove(parameter);
                    }
                } else {

                    // A pending scalar gets its own new array rather than a pooled one, so it
                    // outlives the pool reset at the end of GetResults; an assigned double[] is
                    // stored by reference, so later writes to it show up in the next evaluation.
                    if (this.mParameters.ContainsKey(parameter) == false) {
                        if (value.ReadySet) {
                            value.SetReadyValue(this.BUFFER, new double[this.BUFFER]);
                        }
                        this.mParameters.Add(parameter, value);
                    } else {
                        if (value.ReadySet) {
                            value.SetReadyValue(this.BUFFER, new double[this.BUFFER]);
                        }
                        this.mParameters[parameter] = value;
                    }
                }
            }
        }

        Dictionary<char, CalcObject> mParameters = new Dictionary<char, CalcObject>();

        string mExpression;
        public string Expression {
            get { return mExpression; }
            set { this.mExpression = value; }
        }

        /// <summary>
        /// Splits the text into tokens: brackets, arithmetic signs, commas and every character
        /// found in a function name become single-character operator tokens, so "abs(" yields 'a',
        /// 'b', 's', '('. Uppercase letters become parameter value tokens, and any other run of
        /// characters is collected as a numeric literal.
        /// </summary>
        private void AddString(string input) {
            buffer.Clear();
            for (int i = 0; i < input.Length; i++) {
                char ch = input[i];
                if (ch == '(' || ch == ')' || 
                    ch == '^' || 
                    ch == '/' || ch == '*' || ch == '%' ||
                    ch == '-' || ch == '+' || ch==','
                    || this.GetFunctionChar(ch)) {

                    // A pending literal is emitted before the operator so tokens keep the text's
                    // order.
                    if (buffer.Length > 0) {
                        if (this.GetParameterChar(buffer[0])) {
                            if (this.mParameters.ContainsKey(ch)) {
                                CalcObjects.Add(this.mParameters[ch]);
                            } else {
                                CalcObjects.Add(this.mNull);
                            }
                        } else {

                            // Each literal is parsed and copied into all BUFFER slots of a pooled
                            // array.
                            CalcObjects.Add(new CalcObject(buffer.ToString(), this.BUFFER, this.mArrays.GetObject(this.BUFFER)));
                        }
                    }
                    CalcObjects.Add(new CalcObject(ch));
                    buffer.Clear();
                    continue;
                } else if (this.GetParameterChar(ch)) {
                    // A literal followed directly by a letter, as in "2A", becomes two adjacent
                    // value tokens with no operator between them.
                    if (buffer.Length > 0) {
                        CalcObjects.Add(new CalcObject(buffer.ToString(), this.BUFFER, this.mArrays.GetObject(this.BUFFER)));

                    }
                    // The parameter's CalcObject is added by value, but its Value array is shared
                    // with mParameters.
                    if (this.mParameters.ContainsKey(ch)) {
                        CalcObjects.Add(this.mParameters[ch]);
                    } else {
                        CalcObjects.Add(this.mNull);
                    }
                    buffer.Clear();
                    continue;
                } else {
                    this.buffer.Append(ch);
                }
            }
            if (buffer.Length > 0) {
                CalcObjects.Add(new CalcObject(buffer.ToString(), this.BUFFER, this.mArrays.GetObject(this.BUFFER)));
            }
        }

        /// <summary>
        /// Only A to Z are parameters; lowercase letters are left to function names.
        /// </summary>
        private bool GetParameterChar(char ch) {
            if (ch >= 'A' && ch <= 'Z') { return true; }
            return false;
        }

        /// <summary>
        /// Scans every registered name on each call, so a character such as 's' counts if any name
        /// contains it.
        /// </summary>
        private bool GetFunctionChar(char ch) {
            foreach (string str in this.mFunctions.Keys) {
                if (str.IndexOf(ch) != -1) { return true; }
            }
            return false;
        }

        public string GetString() {
            string result = string.Empty;
            for (int i = 0; i < this.CalcObjects.Count; i++) {
                result += this.CalcObjects[i];
            }
            return result;
        }

        /// <summary>
        /// values may be no longer than the result buffer. Once EvaluateRange finishes, the whole
        /// expression has been reduced to the token at index 0; its buffer is copied out before
        /// mArrays.Reset() because it came from the pool.
        /// </summary>
        public void GetResults(double[] values) {
            SetString(this.mExpression);
            this._calcObjects.Clear();
            for (int i = 0; i < CalcObjects.Count; i++) {
                this._calcObjects.Add(this.CalcObjects[i]);
            }
            int stop = _calcObjects.Count;
            EvaluateRange(_calcObjects, 0, ref stop);
            Array.Copy(_calcObjects[0].Value, values, values.Length);
            this.mArrays.Reset();
        }

        /// <summary>
        /// Collapses one bracket group per DoCalc('(') call until that call finds none, then sweeps
        /// the '_' markers and applies the precedence passes. Example: "(1+2)*3" becomes 3 * 3
        /// after the first call, the second finds no bracket, and the final step gives 9.
        /// </summary>
        private void EvaluateRange(FastStructList<CalcObject> data, int start, ref int stop) {
            int limitCount = 0;
            while (DoCalc('(', data, start, ref stop) == false) {
                // An unmatched '(' makes the bracket pass return false every round, so this count
                // is what ends the loop with an exception.
                if (++limitCount > 1000) { 
                    throw new Exception("Input string problably wrong, due calculating loop did in over 1000 times.");
                }
            }
            //Remove Empty
            int removedToBeginning = clearCalcArray(data, start, stop);
            stop -= removedToBeginning;

            //Do Last
            DoCalc(data, start, ref stop);
        }

        /// <summary>
        /// Returns the first token from start not already marked '_', marking it so the next sweep
        /// drops the token while the function keeps a reference to its array. Throws when every
        /// remaining token is marked.
        /// </summary>
        private double[] GetFirstValidValue(FastStructList<CalcObject> list, int start) {
            for (int i = start; i < list.Count; i++) {
                if (list[i].Operator != '_') {
                    double[] ret = list[i].Value;
                    list.mInternalList[i].Operator = '_';
                    return ret;
                }
            }
            throw new Exception("Invalid");
        }

        /// <summary>
        /// Walks from the function's first letter token, multiplying letter codes into key and
        /// marking each token '_', until it reaches '('. It then scans to the matching ')', and at
        /// each top-level ',' and at that ')' evaluates the argument slice in place and hands its
        /// value to SetArgument by position, so "atantwo(1,2)" sets argument 0 to 1 and argument 1
        /// to 2. removed totals the tokens those evaluations dropped so the caller can shrink its
        /// stop.
        /// </summary>
        BaseFunction GetFunction(int offsetIndex, FastStructList<CalcObject> list, ref int removed) {
            removed = 0;
            int paramIndex = 0;
            BaseFunction ret = null;
            CalcObject[] data = list.mInternalList;
            int key = 1;
            for (; ; ) {
                if (offsetIndex + 1 >= data.Length) { return null; }

                char ch = data[offsetIndex++].Operator;
                data[offsetIndex-1].Operator = '_';
                if (ch == '(') {
                    int count = 1;
                    int funcIndex = offsetIndex;
                    // Stepped back one place because the loop below advances before reading, so
                    // the scan begins just after '('.
                    offsetIndex--;
                    for (; ; ) {

                        offsetIndex++;
                        char chFunction = data[offsetIndex].Operator;
                        if (chFunction == '(') {
                            count++;
                            continue;
                        } else if (chFunction == ')') {

                            count--;
                            if (count == 0) {

                                int it = offsetIndex;
                                // EvaluateRange reduces the slice from funcIndex up to the bracket
                                // and moves offsetIndex back by the number of tokens it removed,
                                // leaving offsetIndex on the closing bracket.
                                this.EvaluateRange(list, funcIndex, ref offsetIndex);
                                data[offsetIndex].Operator = '_';
                                removed += (it - offsetIndex);
                                // KeyNotFoundException here means the letters before '(' do not
                                // multiply to a registered key.
                                ret = this.Functions[key];
                                ret.SetArgument(paramIndex, this.GetFirstValidValue(list, funcIndex));

                                break;
                            }
                        } else if (count == 1 && chFunction == ',') {
                            int it = offsetIndex;
                            this.EvaluateRange(list, funcIndex, ref offsetIndex);
                            data[offsetIndex].Operator = '_';
                            removed += (it - offsetIndex);

                            ret = this.Functions[key];
                            ret.SetArgument(paramIndex++, this.GetFirstValidValue(list, funcIndex));
                            // The next argument's slice starts at this comma, already marked '_'
                            // and swept during that slice's evaluation.
                            funcIndex = offsetIndex;
                        }
                    }
                    break;
                }
                key *= ch;
            }

            return ret;
        }

        /// <summary>
        /// p picks the pass: '(' for bracket groups and function calls, '0' for ^, '1' for * / %,
        /// '2' for + and -. The bracket pass returns true only when it found no '('; the arithmetic
        /// passes return true.
        /// </summary>
        private bool DoCalc(char p, FastStructList<CalcObject> data, int start, ref int stop) {
            if (start == stop) { return true; }
            int foundIndex = 0;
            int foundFunction = 0;
            CalcObject[] objects = data.mInternalList;
            if (p == '(') {

                int count = 0;
                int startIndex = -1;
                int stopIndex = -1;
                for (int i = start; i < stop; i++) {
                    char ch = objects[i].Operator;
                    if (ch == '(') {
                        if (++count == 1) { startIndex = i; }
                        foundIndex++;
                    } else if (ch == ')') {
                        if (--count == 0) {
                            stopIndex = i;

                            // The inner tokens go into a fresh list; the structs are copied but
                            // their arrays are shared.
                            FastStructList<CalcObject> topBrackets = new FastStructList<CalcObject>();
                            for (int j = startIndex + 1; j < stopIndex; j++) {
                                topBrackets.Add(objects[j]);
                            }
                            int topCount = topBrackets.Count;

                            DoCalc('(', topBrackets, 0, ref topCount);
                            if (startIndex > -1) {
                                DoCalc(topBrackets, 0, ref topCount);
                                // Worked example for "(1+2)*3": '(' at 0 and ')' at 4 give 4, so
                                // indices 1 to 4 are removed, the '(' slot takes the result 3, and
                                // stop drops from 7 to 3.
                                int removeRemove = stopIndex - startIndex;
                                this.RemoveRange(data, startIndex + 1, removeRemove);
                                objects[startIndex] = topBrackets[0];


                                stop -= removeRemove;
                            }

                            // Returns after one group because removal shifted the indices;
                            // EvaluateRange calls again to rescan from start.
                            return false;
                        }
                    } else { //FUNCTION

                        // A letter of a function name: the call is evaluated in place wherever it
                        // stands, and its output buffer replaces the first letter.
                        if (this.GetFunctionChar(ch)) {
                            int removedCount = 0;
                            BaseFunction func = this.GetFunction(i, data, ref removedCount);
                            double[] funcOutput = this.mArrays.GetObject(this.BUFFER);
                            // GetFunction marked this first letter '_'; AssignValue resets the
                            // operator to '\0', so this slot survives the sweep below as the
                            // function's result.
                            objects[i].AssignValue(funcOutput);
                            // Runs before the sweep, while the argument arrays taken by
                            // GetFirstValidValue are still held by their tokens and not yet handed
                            // back to the pool.
                            func.Process(funcOutput);
                            int remove = this.clearCalcArray(data, start, stop) + removedCount;
                            stop -= remove;
                        }
                    }
                }
                if (startIndex == -1) {
                    foundIndex = 0;
                    return true;
                }
            } else if (p == '0') {
                // Do ^
                for (bool changed = true; changed; ) {
                    // Folds the leftmost a ^ b into the operator's slot, marks both operands '_',
                    // sweeps them and rescans from start, so 2^3^2 runs as (2^3)^2 = 64. The scan
                    // ends when it reaches the last token without a match.
                    for (int i = start; i < stop; i++) {
                        int it = i + 1;
                        if (it >= stop) {
                            changed = false;
                            break;
                        }
                        if (objects[it].Operator == '^') {
                            // The result length follows the left operand's buffer; the right
                            // operand must be at least as long.
                            subResult.SetLength(objects[i].Value.Length);
                            for (int j = 0; j < this.subResult.Count; j++) {
                                subResult[j] = Math.Pow(objects[i].Value[j], objects[i + 2].Value[j]);
                            }

                            objects[i + 0].Operator = objects[i + 2].Operator = '_';

                            // The operator token becomes the result value, copied into a pooled
                            // array because subResult is reused.
                            objects[it].SetValue(this.subResult.mInternalList, 0, this.subResult.Count, this.mArrays.GetObject(this.BUFFER));
                            break;
                        }
                    }
                    if (data.Count == 0) { changed = false; }
                    int remove = this.clearCalcArray(data, start, stop);
                    stop -= remove;
                }
                return true;
            } else if (p == '1') {
                // Do */%
                for (bool changed = true; changed; ) {
                    // * / and % share one precedence and fold left to right like ^, so 8/4*2 gives
                    // 4; dividing by zero yields infinity or NaN instead of throwing.
                    for (int i = start; i < stop; i++) {
                        int it = i + 1;
                        if (it >= stop) {
                            changed = false;
                            break;
                        }
                        char ch = objects[it].Operator;
                        if (ch == '/') {
                            this.subResult.SetLength(objects[i].Value.Length);
                            for (int j = 0; j < this.subResult.Count; j++) {
                                subResult[j] = objects[i].Value[j] / objects[i + 2].Value[j];
                            }
                            objects[i + 0].Operator = objects[i + 2].Operator = '_';

                            objects[it].SetValue(this.subResult.mInternalList, 0, this.subResult.Count, this.mArrays.GetObject(this.BUFFER));
                            break;
                        } else if (ch == '*') {
                            this.subResult.SetLength(objects[i].Value.Length);
                            for (int j = 0; j < this.subResult.Count;j++ ) {
                                this.subResult[j] = objects[i].Value[j] * objects[i + 2].Value[j];
                            }
                            objects[i + 0].Operator = objects[i + 2].Operator = '_';

                            objects[it].SetValue(this.subResult.mInternalList, 0, this.subResult.Count, this.mArrays.GetObject(this.BUFFER));
                            break;
                        } else if (ch == '%') {
                            this.subResult.SetLength(objects[i].Value.Length);
                            for (int j = 0; j < this.subResult.Count; j++) {
                                // Double remainder keeps the sign of the left operand, e.g. -7 % 3
                                // is -1.
                                subResult[j] = objects[i].Value[j] % objects[i + 2].Value[j];
                            }
                            objects[i + 0].Operator = objects[i + 2].Operator = '_';

                            objects[it].SetValue(this.subResult.mInternalList, 0, this.subResult.Count, this.mArrays.GetObject(this.BUFFER));
                            break;
                        }
                    }
                    if (data.Count == 0) { changed = false; }
                    int remove = this.clearCalcArray(data, start, stop);
                    stop -= remove;
                }
                return true;
            } else if (p == '2') {
                // Do +-
                for (bool changed = true; changed; ) {
                    // + and - fold left to right the same way, so 5-2+1 gives 4.
                    for (int i = start; i < stop; i++) {
                        int it = i + 1; 

                        if (it >= stop) {
                            changed = false;
                            break;
                        }
                        char ch = objects[it].Operator;
                        if (ch == '-') {
                            this.subResult.SetLength(objects[i].Value.Length);
                            for (int j = 0; j < this.subResult.Count; j++) {
                                subResult[j] = objects[i].Value[j] - objects[i + 2].Value[j];
                            }

                            objects[i + 0].Operator = objects[i + 2].Operator = '_';

                            objects[it].SetValue(this.subResult.mInternalList, 0, this.subResult.Count, this.mArrays.GetObject(this.BUFFER));
                            break;
                        } else if (ch == '+') {
                            this.subResult.SetLength(objects[i].Value.Length);
                            for (int j = 0; j < this.subResult.Count; j++) {
                                subResult[j] = objects[i].Value[j] + objects[i + 2].Value[j];
                            }

                            objects[i + 0].Operator = objects[i + 2].Operator = '_';

                            objects[it].SetValue(this.subResult.mInternalList, 0, this.subResult.Count, this.mArrays.GetObject(this.BUFFER));

                            break;
                        }
                    }
                    if (data.Count == 0) { changed = false; }
                    int remove = this.clearCalcArray(data, start, stop);
                    stop -= remove;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calling the passes in this order is what gives ^ precedence over * / %, and those over +
        /// and -.
        /// </summary>
        private void DoCalc(FastStructList<CalcObject> list, int start, ref int stop) {
            // Do ^
            DoCalc('0', list, start, ref stop);

            // Do */%
            DoCalc('1', list, start, ref stop);

            // Do +-
            DoCalc('2', list, start, ref stop);
        }

        /// <summary>
        /// Scans from the last index before stop down to start, so that removing an item never
        /// shifts an index still waiting to be visited.
        /// </summary>
        private int clearCalcArray(FastStructList<CalcObject> data, int start, int stop) {
            if (stop < start) { throw new ArgumentException("clearCalcArray(...) stop can not be less then start"); }
            int count = 0;
            for (int i = stop - 1; i >= start; i--) {
                if (data.mInternalList[i].Operator == '_') {
                    this.ClearElement(data, i);
                    data.RemoveAt(i);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// ClearElement runs before the list removal, while the indices still point at the tokens
        /// being dropped.
        /// </summary>
        private void RemoveRange(FastStructList<CalcObject> data, int start, int length) {
            for (int i = start; i < length; i++) {
                this.ClearElement(data, i);
            }
            data.RemoveRange(start, length);
        }

        /// <summary>
        /// Releases the array only if the pool issued it and still counts it in use, so parameter
        /// arrays, mNull and pending-scalar arrays are left alone; then drops the token's
        /// reference.
        /// </summary>
        private void ClearElement(FastStructList<CalcObject> data, int i) {
            double[] value = data.mInternalList[i].Value;
            if (value != null) {
                if (this.mArrays.IsMyObject(value)) {
                    if (this.mArrays.IsInUse(value)) {
                        this.mArrays.ReleaseObject(value, this.BUFFER);
                    }
                }
                data.mInternalList[i].Value = null;
            }
        }
    }
}
