using System;
using System.Reflection.Emit;

// Evaluates a handful of IL instructions and prints what each pushes.
var evaluator = new ArithmeticEvaluator();

void Show(OpCode opCode, params object[] operands)
{
    Console.WriteLine($"{opCode.Name} {string.Join(", ", operands)} = {evaluator.Evaluate(opCode, operands)}");
}

Show(OpCodes.Sub, 7, 10);
Show(OpCodes.Mul, 1.5, 4.0);
Show(OpCodes.Div_Un, -1, 2);
Show(OpCodes.Shl, 1L, 40);
Show(OpCodes.Cgt_Un, -1, 1);
Show(OpCodes.Conv_U1, 300);
Show(OpCodes.Conv_Ovf_I8, 2.5f);
