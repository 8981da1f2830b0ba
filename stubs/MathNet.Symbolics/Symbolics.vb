' Stand-in for MathNet.Symbolics, with only the members this program calls. It parses infix text
' into an expression tree and evaluates it: numbers, identifiers, + - * / ^ (^ is right-associative
' and binds tighter than * and /), unary minus, brackets and the functions log, lg, ln, exp, cos,
' sin, tan, sec, csc and cot.
Imports System.Collections.Generic
Imports System.Globalization

Namespace MathNet.Symbolics

    ''' <summary>A real number, or a value that is no finite real (then RealValue throws).</summary>
    Public NotInheritable Class FloatingPoint
        Private ReadOnly value As Double

        Private Sub New(value As Double)
            Me.value = value
        End Sub

        Public ReadOnly Property RealValue As Double
            Get
                If Double.IsNaN(value) OrElse Double.IsInfinity(value) Then
                    Throw New InvalidOperationException("The value is not a finite real number.")
                End If
                Return value
            End Get
        End Property

        Public Shared Widening Operator CType(value As Double) As FloatingPoint
            Return New FloatingPoint(value)
        End Operator

        Public Shared Widening Operator CType(value As Integer) As FloatingPoint
            Return New FloatingPoint(value)
        End Operator

        Friend ReadOnly Property RawValue As Double
            Get
                Return value
            End Get
        End Property
    End Class

    ''' <summary>A parsed expression: a number, a symbol, a function call or an operation.</summary>
    Public NotInheritable Class Expression
        Friend Shared ReadOnly Undefined As New Expression(Nothing, Nothing, 0, Nothing)

        Friend ReadOnly Kind As String
        Friend ReadOnly Name As String
        Friend ReadOnly Number As Double
        Friend ReadOnly Operands As Expression()

        Friend Sub New(kind As String, name As String, number As Double, operands As Expression())
            Me.Kind = kind
            Me.Name = name
            Me.Number = number
            Me.Operands = operands
        End Sub

        Public ReadOnly Property IsUndefined As Boolean
            Get
                Return Kind Is Nothing
            End Get
        End Property
    End Class

    Public NotInheritable Class Infix
        ''' <summary>
        ''' Only these ten function names are recognized, so text such as "sqrt(x)" or "abs(x)"
        ''' leaves the bracket unread and parses to Undefined in this stub. The MathNet.Symbolics
        ''' parser also knows functions such as sqrt and abs.
        ''' </summary>
        Private Shared ReadOnly Functions As String() = {"log", "lg", "ln", "exp", "cos", "sin", "tan", "sec", "csc", "cot"}

        Private ReadOnly text As String
        Private position As Integer

        Private Sub New(text As String)
            Me.text = text
        End Sub

        ''' <summary>The expression the text holds, or Undefined when the text does not parse.</summary>
        Public Shared Function ParseOrUndefined(text As String) As Expression
            If text Is Nothing Then
                Return Expression.Undefined
            End If
            Dim parser As New Infix(text)
            Dim result As Expression = parser.ParseSum()
            parser.SkipSpaces()
            If result Is Nothing OrElse parser.position <> text.Length Then
                Return Expression.Undefined
            End If
            Return result
        End Function

        Private Sub SkipSpaces()
            While position < text.Length AndAlso Char.IsWhiteSpace(text(position))
                position += 1
            End While
        End Sub

        Private Function Accept(c As Char) As Boolean
            SkipSpaces()
            If position < text.Length AndAlso text(position) = c Then
                position += 1
                Return True
            End If
            Return False
        End Function

        ' sum := product (("+" | "-") product)*
        Private Function ParseSum() As Expression
            Return ParseBinary("+-", AddressOf ParseProduct)
        End Function

        ' product := unary (("*" | "/") unary)*
        Private Function ParseProduct() As Expression
            Return ParseBinary("*/", AddressOf ParseUnary)
        End Function

        ' A left-associative chain of operands joined by any of the operators.
        Private Function ParseBinary(operators As String, parseOperand As Func(Of Expression)) As Expression
            Dim left As Expression = parseOperand()
            While left IsNot Nothing
                Dim op As Char = Nothing
                For Each candidate As Char In operators
                    If Accept(candidate) Then
                        op = candidate
                        Exit For
                    End If
                Next
                If op = Nothing Then
                    Exit While
                End If
                Dim right As Expression = parseOperand()
                If right Is Nothing Then
                    Return Nothing
                End If
                left = New Expression(op.ToString(), Nothing, 0, {left, right})
            End While
            Return left
        End Function

        ' unary := "-" unary | "+" unary | power
        Private Function ParseUnary() As Expression
            If Accept("-"c) Then
                Dim operand As Expression = ParseUnary()
                Return If(operand Is Nothing, Nothing, New Expression("neg", Nothing, 0, {operand}))
            End If
            If Accept("+"c) Then
                Return ParseUnary()
            End If
            Return ParsePower()
        End Function

        ' power := atom ("^" unary)?   (right-associative)
        Private Function ParsePower() As Expression
            Dim base As Expression = ParseAtom()
            If base IsNot Nothing AndAlso Accept("^"c) Then
                Dim exponent As Expression = ParseUnary()
                Return If(exponent Is Nothing, Nothing, New Expression("^", Nothing, 0, {base, exponent}))
            End If
            Return base
        End Function

        ' atom := number | identifier | function "(" sum ")" | "(" sum ")"
        Private Function ParseAtom() As Expression
            SkipSpaces()
            If position >= text.Length Then
                Return Nothing
            End If
            If Accept("("c) Then
                Dim inner As Expression = ParseSum()
                Return If(inner IsNot Nothing AndAlso Accept(")"c), inner, Nothing)
            End If
            Dim start As Integer = position
            If Char.IsDigit(text(position)) OrElse text(position) = "."c Then
                While position < text.Length AndAlso (Char.IsDigit(text(position)) OrElse text(position) = "."c)
                    position += 1
                End While
                Dim number As Double
                If Not Double.TryParse(text.Substring(start, position - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, number) Then
                    Return Nothing
                End If
                Return New Expression("number", Nothing, number, Nothing)
            End If
            If Char.IsLetter(text(position)) OrElse text(position) = "_"c Then
                While position < text.Length AndAlso (Char.IsLetterOrDigit(text(position)) OrElse text(position) = "_"c)
                    position += 1
                End While
                Dim name As String = text.Substring(start, position - start)
                If Array.IndexOf(Functions, name) >= 0 AndAlso Accept("("c) Then
                    Dim argument As Expression = ParseSum()
                    Return If(argument IsNot Nothing AndAlso Accept(")"c), New Expression("function", name, 0, {argument}), Nothing)
                End If
                Return New Expression("symbol", name, 0, Nothing)
            End If
            Return Nothing
        End Function
    End Class

    Public NotInheritable Class Evaluate
        ''' <summary>The value of the expression with its symbols bound by name; an unbound symbol throws.</summary>
        Public Shared Function Evaluate(symbols As IDictionary(Of String, FloatingPoint), expression As Expression) As FloatingPoint
            Return Value(symbols, expression)
        End Function

        Private Shared Function Value(symbols As IDictionary(Of String, FloatingPoint), e As Expression) As Double
            If e.IsUndefined Then
                Throw New ArgumentException("The expression is undefined.")
            End If
            Select Case e.Kind
                Case "number"
                    Return e.Number
                Case "symbol"
                    Dim bound As FloatingPoint = Nothing
                    ' An unbound symbol throws KeyNotFoundException in this stub. The library's
                    ' evaluator fails with the same message but raises a plain System.Exception,
                    ' so a handler catching KeyNotFoundException would not see the library's
                    ' error.
                    If symbols Is Nothing OrElse Not symbols.TryGetValue(e.Name, bound) Then
                        Throw New KeyNotFoundException("Failed to find symbol " & e.Name)
                    End If
                    Return bound.RawValue
                Case "neg"
                    Return -Value(symbols, e.Operands(0))
                Case "function"
                    Dim x As Double = Value(symbols, e.Operands(0))
                    Select Case e.Name
                        Case "log", "ln"
                            Return Math.Log(x)
                        Case "lg"
                            Return Math.Log10(x)
                        Case "exp"
                            Return Math.Exp(x)
                        Case "cos"
                            Return Math.Cos(x)
                        Case "sin"
                            Return Math.Sin(x)
                        Case "tan"
                            Return Math.Tan(x)
                        Case "sec"
                            Return 1 / Math.Cos(x)
                        Case "csc"
                            Return 1 / Math.Sin(x)
                        Case Else
                            Return 1 / Math.Tan(x)
                    End Select
            End Select
            Dim left As Double = Value(symbols, e.Operands(0))
            Dim right As Double = Value(symbols, e.Operands(1))
            Select Case e.Kind
                Case "+"
                    Return left + right
                Case "-"
                    Return left - right
                Case "*"
                    Return left * right
                Case "/"
                    Return left / right
                Case Else
                    Return Math.Pow(left, right)
            End Select
        End Function
    End Class

End Namespace
