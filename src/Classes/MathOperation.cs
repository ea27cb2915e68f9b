/*
 * The four basic arithmetic operations; Add is zero, the default.
 */
namespace belreren.Classes;

public enum MathOperation
{
    Add,
    Subtract,
    Multiply,
    Divide
}
