-- Test rows for branch 1: two classes in session 1, and two of the students again in session 2.
-- Branch 2 has no transport and no teachers. Fee terms are added by the fixture, named by month.
INSERT INTO ClassMaster VALUES (1, 'Nursery'), (2, 'KG');
INSERT INTO class_structure VALUES (10, 1, 1, 1), (20, 2, 1, 1);
INSERT INTO StudentMaster VALUES (1, 'Asha', 1, 1), (2, 'Bilal', 1, 1), (3, 'Chitra', 1, 1), (4, 'Dev', 1, 1), (5, 'Esha', 1, 1);
INSERT INTO StudentMaster_promotion VALUES (1, 10, 1, 1), (2, 10, 1, 1), (3, 10, 1, 1), (4, 20, 1, 1), (5, 20, 1, 1), (1, 10, 2, 1), (2, 10, 2, 1);
INSERT INTO Student_Attandence VALUES (1, CAST(GETDATE() AS DATE)), (2, CAST(GETDATE() AS DATE)), (4, CAST(GETDATE() AS DATE));
INSERT INTO TransportGenMain VALUES (1, 1, 1), (1, 1, 1), (4, 1, 1);
INSERT INTO PaymentReceipt VALUES (1, 1, 1, GETDATE()), (2, 1, 1, GETDATE());
INSERT INTO paymentreceiptdetail VALUES (1, 10000), (1, 2000), (2, 345);
INSERT INTO School_Staff VALUES (1, 'Class Teacher'), (2, 'Teacher Admin'), (3, 'Principal'), (4, 'Driver'), (5, 'Ayah');
INSERT INTO EmpMaster VALUES (1, 1, 1, 1), (2, 2, 1, 1), (3, 3, 1, 1), (4, 4, 1, 1), (5, 5, 1, 1);
INSERT INTO Staff_Attandence VALUES (1, CAST(GETDATE() AS DATE), '09:00:00'), (1, CAST(GETDATE() AS DATE), '13:00:00'), (1, CAST(GETDATE() AS DATE), '14:00:00'), (3, CAST(GETDATE() AS DATE), '08:30:00');
-- Terms 1 and 2 are the two months before this one, term 3 is this month, term 4 is session 2's.
INSERT INTO FeeGeneration_master VALUES
    (1, 10, 1, 1, 1, 1000), (2, 10, 1, 1, 1, 1000), (3, 10, 1, 1, 1, 1000), (4, 20, 1, 1, 1, 1200), (5, 20, 1, 1, 1, 1200),
    (1, 10, 2, 1, 1, 1000), (2, 10, 2, 1, 1, 1000), (3, 10, 2, 1, 1, 1000), (4, 20, 2, 1, 1, 1200), (5, 20, 2, 1, 1, 1200),
    (1, 10, 3, 1, 1, 1000), (2, 10, 3, 1, 1, 1000), (3, 10, 3, 1, 1, 1000), (4, 20, 3, 1, 1, 1200), (5, 20, 3, 1, 1, 1200);
-- Student 2 misses terms 1 and 2, students 3 and 5 miss term 2; only student 1 has paid this month, in two receipts.
INSERT INTO FeeReceipts VALUES (1, 1, 1, 1000), (3, 1, 1, 1000), (4, 1, 1, 1200), (5, 1, 1, 1200), (1, 1, 2, 1000), (4, 1, 2, 1200), (1, 1, 3, 1000), (1, 1, 3, 500), (1, 1, 4, 500);
